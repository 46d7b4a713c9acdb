/*
 * Singleton that reads each human item's upgrade costs and per-level parameter tables from web
 * config and tracks item levels in the server save. LoadItems parses the "upgCost_" and "itemUpg_"
 * keys, and PostLoadItems then checks their lengths against the bus max level. Item levels are
 * capped by both the bus max level and the current bus level. Upgrade spends coins and raises the
 * level, and the parameter getters read the table at the current or next level.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine;

public class BattleItemUpgradeManager : CommonReader, ISaveable
{
	private BattleItemUpgradeManager() : base(string.Empty)
	{
	}

	public static BattleItemUpgradeManager Instance
	{
		get
		{
			return BattleItemUpgradeManager.instance;
		}
	}

	public static bool UpgradeTypeBiggerIsBetter(BattleItemUpgradeManager.UpgradeType upgradeType)
	{
		// SpawnSpeed is the only type for which a smaller value counts as better.
		return upgradeType != BattleItemUpgradeManager.UpgradeType.SpawnSpeed;
	}

	public override void ClearLoadedItems()
	{
		// This must run before LoadItems, whose Add calls need the dictionary to exist.
		this.webconfig = new Dictionary<CreatureTemplate.CreatureType, BattleItemUpgradeManager.WebConfigEntry>();
	}

	public override bool LoadItems(Dictionary<string, object> dict)
	{
		// Every human item needs both keys, or loading throws.
		foreach (CreatureTemplate.CreatureType creatureType in from t in UnitsManager.Instance.HumanItems
		select t.UnitId)
		{
			string text = (string)this.GetValue(dict, "upgCost_" + creatureType, null, true);
			if (text == null)
			{
				throw new InvalidOperationException("Missing webconfig key upgCost_" + creatureType);
			}
			// Costs are comma-separated integers, e.g. "100,250,500" gives [100, 250, 500]; an
			// empty part such as a trailing comma makes int.Parse throw.
			List<int> costs = (from s in text.Split(new char[]
			{
				','
			})
			select int.Parse(s)).ToList<int>();
			Dictionary<BattleItemUpgradeManager.UpgradeType, List<float>> dictionary = new Dictionary<BattleItemUpgradeManager.UpgradeType, List<float>>();
			Dictionary<string, object> values = this.GetValues(dict, "itemUpg_" + creatureType, true);
			if (values == null)
			{
				throw new InvalidOperationException("Missing webconfig key itemUpg_" + creatureType);
			}
			foreach (KeyValuePair<string, object> keyValuePair in values)
			{
				BattleItemUpgradeManager.UpgradeType upgradeType;
				try
				{
					// Enum.Parse is case-sensitive and also accepts numeric strings; unknown names
					// are logged and skipped rather than failing the load.
					upgradeType = (BattleItemUpgradeManager.UpgradeType)Enum.Parse(typeof(BattleItemUpgradeManager.UpgradeType), keyValuePair.Key);
				}
				catch (Exception)
				{
					UnityEngine.Debug.LogWarning("Failed to parse BattleItemUpgradeManager.UpgradeType: " + keyValuePair.Key);
					continue;
				}
				// The invariant culture makes "1.5" parse the same on every device locale. Two
				// keys naming one type, such as "Damage" and "3", make Add throw.
				dictionary.Add(upgradeType, (from s in ((string)keyValuePair.Value).Split(new char[]
				{
					','
				})
				select float.Parse(s, CultureInfo.InvariantCulture)).ToList<float>());
			}
			if (dictionary.Count == 0)
			{
				// Each item needs at least one recognized parameter.
				throw new InvalidOperationException("parameters.Count == 0");
			}
			this.webconfig.Add(creatureType, new BattleItemUpgradeManager.WebConfigEntry(costs, dictionary));
		}
		return true;
	}

	public override void PostLoadItems()
	{
		// Example: with MaxLevel 5, each item needs 5 costs (one per step up) and 6 values per
		// parameter (levels 0 to 5).
		int maxLevel = BusManager.Instance.MaxLevel;
		foreach (KeyValuePair<CreatureTemplate.CreatureType, BattleItemUpgradeManager.WebConfigEntry> keyValuePair in this.webconfig)
		{
			BattleItemUpgradeManager.WebConfigEntry value = keyValuePair.Value;
			if (value.Costs.Count != maxLevel)
			{
				throw new InvalidOperationException(string.Format("item upgrade costs length must be equal to {0}, unit {1}", maxLevel, keyValuePair.Key));
			}
			foreach (List<float> values in value.Parameters.Values)
			{
				if (values.Count != maxLevel + 1)
				{
					throw new InvalidOperationException(string.Format("item upgrade parameters length must be equal {0}, unit {1}", maxLevel + 1, keyValuePair.Key));
				}
			}
		}
	}

	void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
	{
		saverServer.SaveItem("BattleItemUpgradeManager.levels", JObject.FromObject(this.levels));
	}

	void ISaveable.CleanupBeforeOnLoad()
	{
		this.levels = new Dictionary<CreatureTemplate.CreatureType, int>();
	}

	void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		JObject jobject = loaderServer.LoadItem("BattleItemUpgradeManager.levels", new JObject());
		// Saved levels are kept as they are, and human items missing from the save start at level
		// 0.
		this.levels = jobject.ToObject<Dictionary<CreatureTemplate.CreatureType, int>>();
		foreach (CreatureTemplate.CreatureType creatureType in from t in UnitsManager.Instance.HumanItems
		select t.UnitId)
		{
			if (!this.levels.ContainsKey(creatureType))
			{
				this.levels.Add(creatureType, 0);
			}
		}
	}

	public int GetCurrentLevel(CreatureTemplate.CreatureType itemId)
	{
		// This throws KeyNotFoundException for an item with no level entry.
		return this.levels[itemId];
	}

	public bool HasResourcesForBattleItemUpgrade(CreatureTemplate.CreatureType itemId)
	{
		// The checks run in order: max level, then bus level, then coins, so GetUpgradeCost is
		// reached only below max level and does not throw.
		bool flag = this.IsMaxLevelReached(itemId);
		if (flag)
		{
			return false;
		}
		bool flag2 = this.NeedNewBusLevelToUpgrade(itemId);
		if (flag2)
		{
			return false;
		}
		bool flag3 = MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins) >= this.GetUpgradeCost(itemId);
		return flag3;
	}

	public bool IsMaxLevelReached(CreatureTemplate.CreatureType itemId)
	{
		return this.GetCurrentLevel(itemId) >= BusManager.Instance.MaxLevel;
	}

	public int GetUpgradeCost(CreatureTemplate.CreatureType itemId)
	{
		if (this.IsMaxLevelReached(itemId))
		{
			throw new InvalidOperationException("max level reached");
		}
		int currentLevel = this.GetCurrentLevel(itemId);
		// Costs[level] is the price of going from that level to the next, e.g. an item at level 2
		// costs Costs[2].
		int result = this.webconfig[itemId].Costs[currentLevel];
		return result;
	}

	public bool NeedNewBusLevelToUpgrade(CreatureTemplate.CreatureType itemId)
	{
		int currentLevel = this.GetCurrentLevel(itemId);
		// An item may not rise above the bus level, e.g. with bus Level 3 and MaxLevel 5, an item
		// at level 3 waits for the bus; at level 5 this returns false.
		return currentLevel < BusManager.Instance.MaxLevel && currentLevel >= BusManager.Instance.Level;
	}

	public void Upgrade(CreatureTemplate.CreatureType itemId)
	{
		// Only the max level is enforced here, through GetUpgradeCost throwing; the bus level and
		// coin balance must be checked beforehand, e.g. with HasResourcesForBattleItemUpgrade.
		int upgradeCost = this.GetUpgradeCost(itemId);
		MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, upgradeCost);
		this.levels[itemId]++;
	}

	public float GetParameterValue(CreatureTemplate.CreatureType itemId, BattleItemUpgradeManager.UpgradeType type)
	{
		int currentLevel = this.GetCurrentLevel(itemId);
		return this.GetParameterValue(itemId, type, currentLevel);
	}

	public float GetNextParameterValue(CreatureTemplate.CreatureType itemId, BattleItemUpgradeManager.UpgradeType type)
	{
		if (this.IsMaxLevelReached(itemId))
		{
			// At max level the current value is returned, so current and next are equal.
			return this.GetParameterValue(itemId, type);
		}
		return this.GetParameterValue(itemId, type, this.GetCurrentLevel(itemId) + 1);
	}

	private float GetParameterValue(CreatureTemplate.CreatureType itemId, BattleItemUpgradeManager.UpgradeType type, int itemLevel)
	{
		BattleItemUpgradeManager.WebConfigEntry webConfigEntry = this.webconfig[itemId];
		if (!webConfigEntry.Parameters.ContainsKey(type))
		{
			// A missing type is only logged, and the lookup below then throws
			// KeyNotFoundException.
			UnityEngine.Debug.LogWarning(itemId.ToString() + " " + type.ToString());
		}
		// After PostLoadItems, every level from 0 to MaxLevel is a valid index.
		return webConfigEntry.Parameters[type][itemLevel];
	}

	private static BattleItemUpgradeManager instance = new BattleItemUpgradeManager();

	private Dictionary<CreatureTemplate.CreatureType, BattleItemUpgradeManager.WebConfigEntry> webconfig;

	private Dictionary<CreatureTemplate.CreatureType, int> levels;

	private class WebConfigEntry
	{
		public WebConfigEntry(List<int> costs, Dictionary<BattleItemUpgradeManager.UpgradeType, List<float>> parameters)
		{
			this.Costs = costs;
			this.Parameters = parameters;
		}

		public List<int> Costs { get; private set; }

		public Dictionary<BattleItemUpgradeManager.UpgradeType, List<float>> Parameters { get; private set; }
	}

	/// <summary>
	/// Values parsed from "itemUpg_" config keys by name, so renaming a member breaks matching
	/// keys.
	/// </summary>
	public enum UpgradeType : byte
	{
		HitPoints,
		Healing,
		SpawnSpeed,
		Damage,
		Explosive,
		FireDamage,
		Duration
	}
}
