/*
 * Keeps one shared instance that turns each game event into a single Debug.Log line made of the
 * event name and key=value pairs. A battle runs from BeginEventLevelAchieved, which counts it and
 * opens a MissionStats, to EndEventLevelAchieved, which reports the stats and closes them. In
 * between, the game adds hired units, x-ray uses and the final-wave flag to CurrentMissionStats.
 * Session and battle counts are saved locally through ISaveable and restored on load.
 */
using System.Collections.Generic;
using System.Linq;
using SaveGame;
using UnityEngine;

// The game's analytics facade: each event is written to the log with its parameters, and the global
// parameters (also sent to Helpshift) describe the player. It keeps the statistics of the running mission
// and counts sessions and battles across launches.
public class Analytics : ISaveable
{
	// Steps of the tutorials that are reported by name.
	public enum TutorialStep
	{
		// the second step of the first tutorial: the bar of the 3D bus is tapped
		Tap3DBar = 2,
	}

	// What happened in the mission being played, reported when it ends.
	public class MissionStats
	{
		private readonly Dictionary<CreatureTemplate.CreatureType, int> hiredUnits = new Dictionary<CreatureTemplate.CreatureType, int>();

		public MissionStats(int missionId)
		{
			MissionId = missionId;
			StartTime = Time.realtimeSinceStartup;
		}

		public int MissionId { get; private set; }
		public float StartTime { get; private set; }
		public int XRayUsed { get; private set; }
		public bool IsFinalWave { get; set; }

		public void AddUnit(CreatureTemplate.CreatureType unit)
		{
			int count;
			// A missing unit leaves count at 0, so the first hire stores 1 and the second stores
			// 2.
			hiredUnits.TryGetValue(unit, out count);
			hiredUnits[unit] = count + 1;
		}

		public void AddXRayUsed()
		{
			XRayUsed++;
		}

		public string HiredUnitsToString()
		{
			// Writes each pair as unit:count, separated by spaces; with no hires the result is an
			// empty string.
			return string.Join(" ", hiredUnits.Select(p => p.Key + ":" + p.Value).ToArray());
		}
	}

	private const string SessionsCountKey = "Analytics.EarlierSessionsCount";
	private const string BattlesCountKey = "Analytics.BattlesCount";

	private static readonly Analytics instance = new Analytics();

	private int sessionsCount;
	private int battlesCount;
	/// <summary>
	/// Guards Init, so the current session is counted once however often Init runs.
	/// </summary>
	private bool sessionCounted;

	private Analytics() { }

	public static Analytics Instance { get { return instance; } }

	public MissionStats CurrentMissionStats { get; private set; }

	public void Init()
	{
		if (!sessionCounted)
		{
			sessionCounted = true;
			sessionsCount++;
		}
		// The event is logged on every call; after the first call the count no longer changes.
		LogEvent("session_start", "session", sessionsCount);
	}

	public Dictionary<string, object> GetGlobalParameters()
	{
		// A new dictionary is built on each call, so a caller may change it without touching the
		// others.
		return new Dictionary<string, object>
		{
			{ "app_version", Game.ApplicationVersionShort },
			{ "platform", Application.platform.ToString() },
			{ "language", LocalizationManager.Instance.CurrentLanguageCode.ToString() },
			{ "sessions", sessionsCount },
			{ "battles", battlesCount },
		};
	}

	#region Events

	public void BeginEventLevelAchieved(int missionId)
	{
		// Counted when the battle begins, so a battle that never reaches its end still counts.
		battlesCount++;
		CurrentMissionStats = new MissionStats(missionId);
		LogEvent("level_begin", "mission", missionId, "battle", battlesCount);
	}

	public void EndEventLevelAchieved(MissionsStorage.MissionResult result, int busHP)
	{
		// With no mission begun, only the result and the bus health are reported.
		if (CurrentMissionStats == null)
		{
			LogEvent("level_end", "result", result, "bus_hp", busHP);
			return;
		}

		// Seconds are real time since the mission began, truncated. A start at 10.0 and an end at
		// 103.8 give 93.
		LogEvent("level_end",
			"mission", CurrentMissionStats.MissionId,
			"result", result,
			"bus_hp", busHP,
			"seconds", (int)(Time.realtimeSinceStartup - CurrentMissionStats.StartTime),
			"final_wave", CurrentMissionStats.IsFinalWave,
			"xray_used", CurrentMissionStats.XRayUsed,
			"units", CurrentMissionStats.HiredUnitsToString());
		// Closing the stats makes a second end report for the same mission fall back to the short
		// form.
		CurrentMissionStats = null;
	}

	public void LogEventCompletedTutorial(int tutorial, int step)
	{
		LogEvent("tutorial_completed", "tutorial", tutorial, "step", step);
	}

	public void LogEventCompletedTutorial(int tutorial, TutorialStep step)
	{
		LogEventCompletedTutorial(tutorial, (int)step);
	}

	public void LogEventUnitPurchased(CreatureTemplate.CreatureType unit, bool withDiscount)
	{
		LogEvent("unit_purchased", "unit", unit, "discount", withDiscount);
	}

	public void LogEventUnitUpgraded(CreatureTemplate.CreatureType unit, int level)
	{
		LogEvent("unit_upgraded", "unit", unit, "level", level);
	}

	public void LogEventTeamChanged()
	{
		LogEvent("team_changed");
	}

	public void LogEventRankClaimed(int rank)
	{
		LogEvent("rank_claimed", "rank", rank);
	}

	public void LogEventVideoWatched(string network, string zone, bool didEarnReward, int extendedParam)
	{
		LogEvent("video_watched", "network", network, "zone", zone, "rewarded", didEarnReward, "param", extendedParam);
	}

	public void LogEventNotification(bool isEnabled)
	{
		LogEvent("notifications", "enabled", isEnabled);
	}

	public void LogEventRateGameStatus(string status)
	{
		LogEvent("rate_game", "status", status);
	}

	public void LogEventGameUpdated(string previousVersion)
	{
		LogEvent("game_updated", "from", previousVersion, "to", Game.ApplicationVersionShort);
	}

	public void LogEventOpenDA()
	{
		LogEvent("open_da");
	}

	public void LogEventCrossPromoShowed(CrossPromoQuest.PromoType promoType)
	{
		LogEvent("cross_promo_showed", "promo", promoType);
	}

	public void LogEventOpenCrossPromoLink(CrossPromoQuest.PromoType promoType)
	{
		LogEvent("cross_promo_opened", "promo", promoType);
	}

	public void OnItemPurchasedIos(string productId, string price, string currency, string transactionId, bool isRestored, bool isSandbox, int boughtCount)
	{
		LogEvent("iap_purchased",
			"product", productId,
			"price", price,
			"currency", currency,
			"transaction", transactionId,
			"restored", isRestored,
			"sandbox", isSandbox,
			"count", boughtCount);
	}

	// name, then key/value pairs
	private void LogEvent(string name, params object[] parameters)
	{
		var text = new System.Text.StringBuilder("Analytics event: ").Append(name);
		// Parameters are read in pairs, so an unpaired last value is left out. With no parameters,
		// only the name is written.
		for (int i = 0; i + 1 < parameters.Length; i += 2)
		{
			text.Append(' ').Append(parameters[i]).Append('=').Append(parameters[i + 1]);
		}
		Debug.Log(text.ToString());
	}

	#endregion

	#region ISaveable

	void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
	{
		// the sessions so far, this one included: the earlier sessions of the next launch
		saverLocal.SaveItem(SessionsCountKey, sessionsCount);
		saverLocal.SaveItem(BattlesCountKey, battlesCount);
	}

	void ISaveable.CleanupBeforeOnLoad()
	{
		// A mission open before a load is dropped, and its end is then logged without stats.
		CurrentMissionStats = null;
	}

	void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		// Load and Init may come in either order and give the same count. With 4 saved, Init then
		// load gives 1 and then 4 + 1 = 5; load then Init gives 4 and then 5.
		sessionsCount = loaderLocal.LoadItem(SessionsCountKey, 0) + (sessionCounted ? 1 : 0);
		battlesCount = loaderLocal.LoadItem(BattlesCountKey, 0);
	}

	#endregion
}
