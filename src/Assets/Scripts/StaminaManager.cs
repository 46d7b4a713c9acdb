/*
 * Keeps the player's stamina, with a stash inside it, and regenerates stamina over time. It also
 * defines two weighted stamina drop types. The raw stamina field includes stashed stamina, and the
 * public Stamina value subtracts the stash until AddFromStash releases it; Init releases the whole
 * stash on each scene-controller change. Regeneration follows the NTP-based date: Regenerate adds
 * one point per whole gain period since lastGainTime, up to MaxStamina, while direct additions may
 * go as high as 999. Only the raw stamina and lastGainTime are saved, both to the server saver. On
 * load, elapsed offline time is regenerated without raising StaminaChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class StaminaManager : SaveGame.ISaveable
{
	#region DropTypes
	public enum StaminaDropType
	{
		Common,
		Rare
	}

	public class StaminaDrop
	{
		public StaminaDrop(StaminaDropType dropType, int count, int weight, bool isRare, int cost, string localizationKey)
		{
			DropType = dropType;
			Count = count;
			Weight = weight;
			IsRare = isRare;
			Cost = cost;
			LocalizationKey = localizationKey;
		}

		public StaminaDropType DropType { get; private set; }
		public int Count { get; private set; }
		public int Weight { get; private set; }
		public bool IsRare { get; private set; }
		public int Cost { get; private set; }
		public string LocalizationKey { get; private set; }
	}
	#endregion

	public const int MinStaminaDropFromCase = 2;

	/// <summary>
	/// This is the absolute cap for Add and AddToStash, which can go beyond MaxStamina.
	/// </summary>
	private const int TotalMaxStamina = 999;
	private static StaminaManager instance = new StaminaManager();

	private int maxStamina;
	private int stamina;
	private int staminaStash;
	private DateTime lastGainTime;
	private float staminaMinutesToGain;

	SortedList<StaminaDropType, StaminaDrop> staminaDropInfo;

	private StaminaManager()
	{
		// SortedList orders by key, so Values index 0 is Common (weight 80) and index 1 is Rare
		// (weight 20). GetRandomStaminaDrop depends on these indices.
		var ordering = new SortedList<StaminaDropType, StaminaDrop>();
		ordering.Add(StaminaDropType.Common, new StaminaDrop(StaminaDropType.Common, 2, 80, false, 60, "gui.menu.AssistantPackOpen.barrel"));
		ordering.Add(StaminaDropType.Rare, new StaminaDrop(StaminaDropType.Rare, 8, 20, true, 120, "gui.menu.AssistantPackOpen.fullBarrel"));
		staminaDropInfo = ordering;

		StaminaChanged = a => { };
	}

	public event Action<int> StaminaChanged;

	public static StaminaManager Instance { get { return instance; } }

	public int Stamina
	{
		// Stashed stamina is counted in the stamina field but hidden from this value.
		get { return stamina - staminaStash; }
	}

	public bool IsFull
	{
		get { return Stamina >= MaxStamina; }
	}

	public int MaxStamina
	{
		// The configured maximum is cached on first read. A configured value of 0 is read again on
		// every access.
		get { return maxStamina != 0 ? maxStamina : maxStamina = WebConfigParams.Instance.MaxStamina; }
	}

	public TimeSpan RemainingTime
	{
		// This can be negative once the gain time has passed and no regeneration has run yet.
		get { return lastGainTime + TimeSpan.FromMinutes(staminaMinutesToGain) - ConfigAndDateLoader.Instance.NTPBasedDate; }
	}

	public static bool ParseStamina(string s, out StaminaDropType type, bool logWarning = false)
	{
		try
		{
			// Enum.Parse throws ArgumentException for an unknown name. That case returns false and
			// sets the type to Common.
			type = (StaminaDropType)Enum.Parse(typeof(StaminaDropType), s);
		}
		catch (ArgumentException)
		{
			if (logWarning) Debug.LogWarning("Can't parse stamina: " + s);
			type = StaminaDropType.Common;
			return false;
		}
		return true;
	}

	public void Init()
	{
		ConfigAndDateLoader.Instance.NTPDateChanged += OnNTPBasedDateChanged;
		Game.Instance.SceneControllerChanged += (SceneController c) => { AddFromStash(staminaStash); };
	}

	public void Add(int amount)
	{
		AddInternal(amount, true);
	}

	private void AddInternal(int amount, bool raiseEvent)
	{
		// At or above 999 the call returns quietly before the sign check, so a negative amount
		// only throws below the cap.
		if (amount == 0 || stamina >= TotalMaxStamina)
		{
			return;
		}
		if (amount < 0)
		{
			throw new InvalidOperationException();
		}
		
		stamina += amount;
		// Example: stamina 995 plus 10 is clamped to 999.
		if (stamina > TotalMaxStamina)
		{
			stamina = TotalMaxStamina;
		}
			
		if (raiseEvent)
		{
			StaminaChanged(Stamina);
		}
	}

	public void Remove(int amount)
	{
		if (amount < 0 || amount > stamina)
		{
			throw new InvalidOperationException();
		}

		int oldStamina = stamina;
		stamina -= amount;
		// Dropping from full to below the maximum restarts the regeneration timer now, so points
		// are not granted for time spent full.
		if (oldStamina >= MaxStamina && stamina < MaxStamina)
		{
			lastGainTime = ConfigAndDateLoader.Instance.NTPBasedDate;
		}
		StaminaChanged(Stamina);
	}

	/// <summary>
	/// The stamina is counted at once but raises no event. Example: stamina 990 and a request of 20
	/// stashes only 9.
	/// </summary>
	public void AddToStash(int amount)
	{
		if (amount > TotalMaxStamina - stamina)
		{
			amount = TotalMaxStamina - stamina;
		}
			
		stamina += amount;
		staminaStash += amount;
	}

	public void AddFromStash(int amount)
	{
		if (amount <= 0) return;

		// Only as much as the stash holds is released. A larger request logs a warning but still
		// releases the stash that exists.
		int fromStash = Mathf.Min(staminaStash, amount);
		if (amount > staminaStash)
		{
			Debug.LogWarningFormat("StaminaManager.AddFromStash: not enough stamina in stash, requested {0}, in stash {1}", amount, staminaStash);
		}
		staminaStash -= fromStash;
		StaminaChanged(Stamina);
	}

	private void Refill()
	{
		int addCount = MaxStamina - stamina;
		if (addCount > 0)
		{
			Add(addCount);
		}
	}

	private void OnNTPBasedDateChanged(DateTime ntpBasedDate)
	{
		Regenerate(ntpBasedDate, true);
	}

	private void Regenerate(DateTime ntpBasedDate, bool raiseEvent)
	{
		// If the given date is not later than the last gain, the stored time moves to that date
		// and nothing is added.
		if (lastGainTime >= ntpBasedDate)
		{
			lastGainTime = ntpBasedDate;
			return;
		}
		
		if (stamina >= MaxStamina)
		{
			return;
		}

		float staminaGainPeriodMinutes = staminaMinutesToGain;
		TimeSpan diff = ntpBasedDate - lastGainTime;
		// Example: with a 5-minute period and 12 elapsed minutes, 2 points are added and
		// lastGainTime moves forward 10 minutes, keeping the 2-minute remainder.
		int staminaToAdd = (int)((float)diff.TotalMinutes / staminaGainPeriodMinutes);
		if (staminaToAdd > 0)
		{
			// The timer advances by every whole period elapsed, even when the clamp below adds
			// fewer points.
			lastGainTime += TimeSpan.FromMinutes(staminaToAdd * staminaGainPeriodMinutes); 
			if (staminaToAdd > MaxStamina - stamina)
			{
				staminaToAdd = MaxStamina - stamina;
			}
			AddInternal(staminaToAdd, raiseEvent);
		}
	}

	void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
	{
		saverServer.SaveItem("StaminaManager.stamina", stamina);
		saverServer.SaveItem("StaminaManager.lastGainTime", lastGainTime);
	}

	void SaveGame.ISaveable.CleanupBeforeOnLoad()
	{
		// The stash is not saved, so it is cleared before each load.
		staminaStash = 0;
	}

	void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
	{
		// When the key is missing, stamina starts at the maximum and the timer starts at the
		// current NTP-based date.
		stamina = loaderServer.LoadItem("StaminaManager.stamina", MaxStamina);
		lastGainTime = loaderServer.LoadItem("StaminaManager.lastGainTime", ConfigAndDateLoader.Instance.NTPBasedDate);

		// The gain period has to be set before Regenerate, which divides by it.
		staminaMinutesToGain = WebConfigParams.Instance.StaminaMinutesToGain;
		Regenerate(ConfigAndDateLoader.Instance.NTPBasedDate, false);
	}

	public TimeSpan GetTimeUntilStaminaFill()
	{
		int amount = MaxStamina - stamina;
		if (amount <= 0)
		{
			return TimeSpan.Zero;
		}

		// Example: max 10, stamina 7, a 5-minute period and 3 minutes remaining gives 5 × 2 + 3 =
		// 13 minutes.
		float fillMinutes = staminaMinutesToGain * (amount - 1) + (float)RemainingTime.TotalMinutes;
		TimeSpan fillTimeSpan = TimeSpan.FromMinutes(fillMinutes);
		return fillTimeSpan;
	}

	public StaminaDrop GetStaminaDrop(StaminaDropType type)
	{
		return staminaDropInfo[type];
	}

	public StaminaDrop GetRandomStaminaDrop()
	{
		// DropManager receives the number of drops plus accessors for each drop and its weight, by
		// index.
		return DropManager.GenerateDrop<StaminaDrop>(staminaDropInfo.Count,
			i => staminaDropInfo.Values[i],
			i => staminaDropInfo.Values[i].Weight);
	}

	public string GetStaminaDropName(StaminaDropType type)
	{
		// The indexer throws KeyNotFoundException if the type has no entry.
		var drop = staminaDropInfo[type];
		return LocalizationManager.Instance.Get(drop.LocalizationKey);
	}
}
