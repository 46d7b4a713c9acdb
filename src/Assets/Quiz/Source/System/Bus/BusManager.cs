/*
 * Keeps the player's bus level and chosen bus in a process-wide singleton and saves both through
 * the server saver. It derives feature values, unlocked slots and upgrade rules from per-level
 * characteristics. Slot unlocks are listed per level as string ids, and SlotInfos maps those
 * strings to numeric slot ids. Upgrade spends coins, raises the level and then fires BusUpgraded,
 * so listeners see the new level.
 */
using SaveGame;
using System;
using System.Collections.Generic;
using System.Linq;

public class BusManager : ISaveable
{
	private const int StartLevel = 1;
	private const CarId StartBus = CarId.Bus1;
	private const string BusSaveablePrefix = "BusManager.";

	private static BusManager instance = new BusManager();

	public class SlotInfo
	{
		public BusSlotButton.ButtonType ButtonType { get; set; }
		public int Number { get; set; }
		public int[] AvailableSlotsIds { get; set; }
		private string id;

		/// <summary>
		/// The id is built lazily from the button type name and the number, so Shield and 3 give
		/// "Shield3". UnlockedSlotsIds matches these strings against the slots that level
		/// characteristics unlock.
		/// </summary>
		public string Id { get { return string.IsNullOrEmpty(id) ? id = ButtonType.ToString() + Number.ToString() : id; } }
	}

	public enum Feature
	{
		None,
		Durability,
		Damage,
		Slots,
		Shield,
	}
	public enum FeatureLevel
	{
		None,
		Current,
		Next,
	}
	public enum FeatureSource
	{
		None,
		Full,
		PlacedParts,
		BusLevel,
	}

	/// <summary>
	/// Starts with an empty handler, so Upgrade can raise the event without a null check.
	/// </summary>
	public event Action BusUpgraded = () => { };

	private BusManager()
	{
		var slots = new List<SlotInfo>
		{
			new SlotInfo
			{
				// Paint has no numeric slot ids, so unlocking it adds nothing to UnlockedSlotsIds.
				ButtonType = BusSlotButton.ButtonType.Paint,
				Number = 1,
				AvailableSlotsIds = null
			},
			new SlotInfo
			{
				ButtonType = BusSlotButton.ButtonType.Wheel,
				Number = 1,
				AvailableSlotsIds = new [] { 13 }
			},
			new SlotInfo
			{
				ButtonType = BusSlotButton.ButtonType.Step,
				Number = 1,
				AvailableSlotsIds = new [] { 10 }
			},
			new SlotInfo
			{
				ButtonType = BusSlotButton.ButtonType.Tube,
				Number = 1,
				AvailableSlotsIds = new [] { 11 }
			},
			new SlotInfo
			{
				ButtonType = BusSlotButton.ButtonType.TopPipe,
				Number = 1,
				AvailableSlotsIds = new [] { 12 }
			},
		};

		// Shield slots 1 to 8 map to ids 9 down to 2; for example, Shield3 gets 7.
		for (var i = 1; i <= 8; i++)
		{
			slots.Add(new SlotInfo
			{
				ButtonType = BusSlotButton.ButtonType.Shield,
				Number = i,
				AvailableSlotsIds = new [] { 10 - i }
			});
		}

		SlotInfos = slots;
	}

	public static BusManager Instance { get { return instance; } }
	public List<SlotInfo> SlotInfos { get; private set; }
	public int Level { get; private set; }
	public int MaxLevel { get { return RankStorage.Instance.MaxPlayerLevel; } }

	public bool MaxLevelReached
	{
		get { return Level == MaxLevel; }
	}

	public CarId CurrentBus { get; private set; }

	public IEnumerable<string> UnlockedSlots
	{
		get { return GetUnlockedSlots(Level); }
	}

	public IEnumerable<int> UnlockedSlotsIds
	{
		get
		{
			// Keeps only the SlotInfos whose string id appears among the unlocked slots of levels
			// 1 to Level, then flattens their numeric ids.
			return SlotInfos
					.Where(info => UnlockedSlots.Contains(info.Id) && info.AvailableSlotsIds != null)
					.SelectMany(info => info.AvailableSlotsIds);
		}
	}

	public bool UpgradeAvailable
	{
		// The && operators short-circuit, so UpgradeCost, which reads the characteristics for
		// Level + 1, is not queried once the maximum level is reached.
		get { return !MaxLevelReached && UpgradeAvailableByRank && UpgradeAvailableByCoins; }
	}

	public bool UpgradeAvailableByRank
	{
		get { return Level < RankStorage.Instance.PlayerLevel; }
	}

	public bool UpgradeAvailableByCoins
	{
		get { return UpgradeCost <= MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins); }
	}

	public int UpgradeCost
	{
		get { return BusCharacteristicsStorage.Instance.GetCharacteristics(Level + 1).UpgradeCost; }
	}

	public void CleanupBeforeOnLoad()
	{
		Level = StartLevel;
		CurrentBus = StartBus;
	}

	/// <summary>
	/// Reads only the server loader. If the saved bus is empty or maps to CarId.None, the bus falls
	/// back to Bus1.
	/// </summary>
	public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		Level = loaderServer.LoadItem(BusSaveablePrefix + "Level", StartLevel);

		string loadedBus = loaderServer.LoadItem(BusSaveablePrefix + "CurrentBus", string.Empty);

		if (string.IsNullOrEmpty(loadedBus))
		{
			CurrentBus = StartBus;
			return;
		}

		CurrentBus = CarUtils.GetCarIdFromString(loadedBus);

		if (CurrentBus == CarId.None)
		{
			CurrentBus = StartBus;
		}
	}

	public void OnSave(ISaver saverLocal, ISaver saverServer)
	{
		// The bus is stored by its enum name, and OnLoad turns that name back into a CarId.
		saverServer.SaveItem(BusSaveablePrefix + "Level", Level);
		saverServer.SaveItem(BusSaveablePrefix + "CurrentBus", CurrentBus.ToString());
	}

	public int GetFeatureValue(Feature feature, FeatureSource option = FeatureSource.Full, FeatureLevel level = FeatureLevel.Current)
	{
		int busLevel;
		switch (level)
		{
			case FeatureLevel.Current:
				busLevel = Level;
				break;
			case FeatureLevel.Next:
				busLevel = Level + 1;
				break;
			default:
				throw new Exception(string.Format("Invalid FeatureLevel: {0} {1} {2}", feature, option, level));
		}

		// Asking for Next at the maximum level ends here. For example, with MaxLevel 10 and Level
		// 10, busLevel becomes 11.
		if (busLevel > MaxLevel)
		{
			string s = string.Format("BusManager.GetFeatureValue({0} {1} {2}) for lvl > MaxLevel", feature, option, level);
			throw new Exception(s);
		}

		switch (option)
		{
			case FeatureSource.Full:
				// Parts handle only Durability and Shield, and level data handles only Damage,
				// Durability and Slots. So Full works only for Durability at the current level,
				// and any other combination throws from one of the two helpers.
				return GetFeatureValueByParts(feature, level) + GetFeatureValueByLevel(feature, busLevel);
			case FeatureSource.PlacedParts:
				return GetFeatureValueByParts(feature, level);
			case FeatureSource.BusLevel:
				return GetFeatureValueByLevel(feature, busLevel);
			default:
				throw new Exception(string.Format("Invalid FeatureSource: {0} {1} {2}", feature, option, level));
		}
	}

	private int SumEquippedPartsInfos(Func<CarPartsManager.CarPartInfo, int> selector)
	{
		return CarPartsManager.Instance.GetEquippedParts(CurrentBus)
						   .Sum(part => selector(part.Info));
	}

	private int GetFeatureValueByParts(Feature feature, FeatureLevel level)
	{
		// Next is rejected here, which also makes both Full and PlacedParts throw when asked for
		// the next level.
		if (level != FeatureLevel.Current)
		{
			throw new Exception("GetFeatureValueByParts available only for current level, requested: " + level);
		}

		switch (feature)
		{
			case Feature.Durability:
				return SumEquippedPartsInfos(part => part.Durability);
			case Feature.Shield:
				return SumEquippedPartsInfos(part => part.Shield);
			default:
				throw new Exception("Unexpected GetFeatureValue by Parts: " + feature);
		}
	}

	private IEnumerable<int> GetLevels(int max)
	{
		// Yields 1 through max, and yields nothing when max is below 1.
		for (var lvl = 1; lvl <= max; lvl++)
		{
			yield return lvl;
		}
	}

	public IEnumerable<string> GetUnlockedSlots(int level)
	{
		return GetLevels(level)
			.Select(lvl => BusCharacteristicsStorage.Instance.GetCharacteristics(lvl))
			.Where(characteristics => characteristics.UnlockedSlots != null)
			.SelectMany(characteristics => characteristics.UnlockedSlots);
	}

	private int GetFeatureValueByLevel(Feature feature, int level)
	{
		switch (feature)
		{
			case Feature.Damage:
				return BusCharacteristicsStorage.Instance.GetCharacteristics(level).Damage;
			case Feature.Durability:
				return BusCharacteristicsStorage.Instance.GetCharacteristics(level).Durability;
			case Feature.Slots:
				// Counts every unlocked slot entry over levels 1 to level. If level 1 unlocks 2
				// slots and level 2 unlocks 3, level 2 gives 5.
				return GetLevels(level)
					.Select(lvl => BusCharacteristicsStorage.Instance.GetCharacteristics(lvl))
					.Where(characteristics => characteristics.UnlockedSlots != null)
					.Sum(characteristics => characteristics.UnlockedSlots.Length);
			default:
				throw new Exception("Unexpected GetFeatureValue by Level: " + feature);
		}
	}

	public void Upgrade()
	{
		if (!UpgradeAvailable)
		{
			string message = string.Format("Can't upgrade. MaxLevelReached {0}, UpgradeAvailableByRank {1}, UpgradeAvailableByCoins {2}",
					MaxLevelReached, UpgradeAvailableByRank, UpgradeAvailableByCoins);
			throw new Exception(message);
		}

		// The cost is charged before the increment, so it is the price of the level being bought.
		// Raising the level first would charge the price of the level after it.
		MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, UpgradeCost);
		++Level;
		BusUpgraded();
	}
}
