/*
 * A single shared reader. The base class is built with the "param_" prefix, and LoadItems sets
 * every property from the given dictionary through the typed getters below. Each getter passes its
 * key and a default to the base class's GetPrefixedValue and converts the result with the
 * invariant culture. Until the first LoadItems, the properties hold the type defaults (0, false,
 * null), not the defaults written in LoadItems.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

// The game-wide tunables of the web config ("param_<name>" keys): stamina costs and gains, video rewards and
// cooldowns, unlock stars of the features, weekly event timings. Rewards are QuestReward strings.
public sealed class WebConfigParams : CommonReader
{
	/// <summary>
	/// Created when the type is initialized; the private constructor leaves this as the only
	/// instance reachable through Instance.
	/// </summary>
	private static WebConfigParams instance = new WebConfigParams ();

	private WebConfigParams ()
		: base ( "param_" )
	{
	}

	public static WebConfigParams Instance { get { return instance; } }

	// stamina
	public int MaxStamina { get; private set; }
	public float StaminaMinutesToGain { get; private set; }
	public int StaminaSpendTile { get; private set; }
	public int StaminaSpendBattle { get; private set; }
	public int StaminaSpendSideBattle { get; private set; }

	// videos
	public int VideoUnlockStars { get; private set; }
	public int VideoLowStamina { get; private set; }
	public string VideoStaminaReward { get; private set; }
	public string VideoCoinsReward { get; private set; }
	public string VideoCoinsRewardBonus { get; private set; }
	public TimeSpan VideoCoinsCooldown { get; private set; }
	public int VideoCoinsMaxRewardsInARow { get; private set; }
	public int VideoBoxCountView { get; private set; }
	public TimeSpan VideoBoxCooldown { get; private set; }
	public string VideoRewardFirstVictory { get; private set; }
	public string VideoRewardFirstThreeStars { get; private set; }

	// ads
	public int AdWeightUnityAds { get; private set; }
	/// <summary>
	/// Despite the Minutes in its name, this holds a TimeSpan built from the minutes key, not a
	/// number of minutes.
	/// </summary>
	public TimeSpan AdVictoryBreakCooldownMinutes { get; private set; }

	// cross promo
	public int CrossPromoDA_Stars { get; private set; }
	public TimeSpan CrossPromoDA_Cooldown { get; private set; }

	// features unlocked by earned stars
	public int BuffUnlockStars { get; private set; }
	public int KTPlayUnlockStars { get; private set; }
	public int TimeBoxesUnlockStars { get; private set; }
	public int WeeklyEventsUnlockStars { get; private set; }

	// weekly events
	public TimeSpan WeeklyEventsTopRequestCooldown { get; private set; }
	public TimeSpan WeeklyEventsNoOneTriesNotificationTime { get; private set; }
	public bool EqualizeUnitsMeeleRadiusInEvent { get; private set; }

	// missions ids separated by spaces
	public string BossMissions { get; private set; }
	// "min-max"
	public string MilitaryPackBadgesCount { get; private set; }
	// percent of first launches that ask for the A/B test config
	public float WebConfigABTestChance { get; private set; }

	/// <summary>
	/// Nothing is reset here: every property is reassigned by the next LoadItems call instead.
	/// </summary>
	public override void ClearLoadedItems ()
	{
	}

	/// <summary>
	/// Always returns true. A value that cannot be converted makes Convert throw out of this
	/// method, so the properties set before it keep their new values and the later ones keep their
	/// old values.
	/// </summary>
	public override bool LoadItems ( Dictionary<string, object> dict )
	{
		MaxStamina = GetInt ( dict, "maxStamina", 30 );
		StaminaMinutesToGain = GetFloat ( dict, "staminaMinutesToGain", 5f );
		StaminaSpendTile = GetInt ( dict, "staminaSpendTile", 1 );
		StaminaSpendBattle = GetInt ( dict, "staminaSpendBattle", 5 );
		StaminaSpendSideBattle = GetInt ( dict, "staminaSpendSideBattle", 3 );

		VideoUnlockStars = GetInt ( dict, "videoUnlockStars", 0 );
		VideoLowStamina = GetInt ( dict, "videoLowStamina", 5 );
		VideoStaminaReward = GetString ( dict, "videoStaminaReward" );
		VideoCoinsReward = GetString ( dict, "videoCoinsReward" );
		VideoCoinsRewardBonus = GetString ( dict, "videoCoinsRewardBonus" );
		// The float minutes become a TimeSpan: 0.5 gives 30 seconds, and the default 0 gives
		// TimeSpan.Zero.
		VideoCoinsCooldown = TimeSpan.FromMinutes ( GetFloat ( dict, "videoCoinsCooldownMinutes", 0f ) );
		VideoCoinsMaxRewardsInARow = GetInt ( dict, "videoCoinsMaxRewardsInARow", 1 );
		VideoBoxCountView = GetInt ( dict, "videoBoxCountView", 1 );
		VideoBoxCooldown = TimeSpan.FromMinutes ( GetFloat ( dict, "videoBoxCooldownMinutes", 0f ) );
		VideoRewardFirstVictory = GetString ( dict, "videoRewardFirstVictory" );
		VideoRewardFirstThreeStars = GetString ( dict, "videoRewardFirstThreeStars" );

		AdWeightUnityAds = GetInt ( dict, "adWeightUnityAds", 1 );
		AdVictoryBreakCooldownMinutes = TimeSpan.FromMinutes ( GetFloat ( dict, "adVictoryBreakCooldownMinutes", 0f ) );

		CrossPromoDA_Stars = GetInt ( dict, "crossPromoDAStars", 0 );
		// Read in hours: 1.5 gives 90 minutes.
		CrossPromoDA_Cooldown = TimeSpan.FromHours ( GetFloat ( dict, "crossPromoDACooldownHours", 0f ) );

		BuffUnlockStars = GetInt ( dict, "buffUnlockStars", 0 );
		KTPlayUnlockStars = GetInt ( dict, "ktplayUnlockStars", 0 );
		TimeBoxesUnlockStars = GetInt ( dict, "timeBoxesUnlockStars", 0 );
		WeeklyEventsUnlockStars = GetInt ( dict, "weeklyEventsUnlockStars", 0 );

		// Read in seconds, unlike the minute and hour keys around it.
		WeeklyEventsTopRequestCooldown = TimeSpan.FromSeconds ( GetFloat ( dict, "weeklyEventsTopRequestCooldownSeconds", 0f ) );
		WeeklyEventsNoOneTriesNotificationTime = TimeSpan.FromHours ( GetFloat ( dict, "weeklyEventsNoOneTriesNotificationHours", 0f ) );
		EqualizeUnitsMeeleRadiusInEvent = GetBool ( dict, "equalizeUnitsMeeleRadiusInEvent", false );

		BossMissions = GetString ( dict, "bossMissions" );
		// Kept as text; the "min-max" form is not checked here.
		MilitaryPackBadgesCount = GetString ( dict, "militaryPackBadgesCount", "0-0" );
		WebConfigABTestChance = GetFloat ( dict, "webConfigABTestChance", 0f );

		return true;
	}

	private int GetInt ( Dictionary<string, object> dict, string key, int defaultValue )
	{
		// Convert.ToInt32 rounds a boxed double to even, so 2.5 gives 2. A string "2.5" throws
		// FormatException.
		return Convert.ToInt32 ( GetPrefixedValue ( dict, key, defaultValue, true ), CultureInfo.InvariantCulture );
	}

	private float GetFloat ( Dictionary<string, object> dict, string key, float defaultValue )
	{
		// With the invariant culture, "1.5" reads as 1.5 whatever the device locale.
		return Convert.ToSingle ( GetPrefixedValue ( dict, key, defaultValue, true ), CultureInfo.InvariantCulture );
	}

	private bool GetBool ( Dictionary<string, object> dict, string key, bool defaultValue )
	{
		// Accepts a bool or "true"/"false" in any letter case. A boxed number converts to true
		// when it is not 0, but the string "1" throws FormatException.
		return Convert.ToBoolean ( GetPrefixedValue ( dict, key, defaultValue, true ), CultureInfo.InvariantCulture );
	}

	private string GetString ( Dictionary<string, object> dict, string key, string defaultValue = "" )
	{
		// A null value gives an empty string, not null. A number is formatted with the invariant
		// culture, so 1.5 gives "1.5".
		return Convert.ToString ( GetPrefixedValue ( dict, key, defaultValue, true ), CultureInfo.InvariantCulture );
	}
}
