/*
 * Connects the Unity Ads SDK wrapper to AdManager through IAdAdapter, mapping each zone to a
 * placement whose enum name is the string id used with the SDK. Init picks the Android wrapper
 * outside the editor and UnityAdsFake inside it. It then hooks the wrapper's callbacks, starts the
 * polling coroutine and initializes the SDK. Ready callbacks mark a placement ready and raise
 * availability, while the coroutine polls ready placements and reports any that stop being ready.
 * The zone passed to ShowAd is remembered and used for the start, reward and finish events.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityAds;

public class UnityAdsManager : IAdAdapter
{
	public enum PlacementId
	{
		coinsQuest,
		doubleVictoryCoins,
		fuel,
		restartMission,
		skipTimeBoxCoins,
		victoryBreak,
		count
	};

	/// <summary>
	/// Indexed by PlacementId value, which equals the matching Zone value because ConvertToZone
	/// keeps the enum order; every entry starts false.
	/// </summary>
	private List<bool> readyPlacements = new List<bool>( Enumerable.Repeat( false, (int)PlacementId.count ) );

	private UnityAds.IUnityAds unityAds;

	private AdManager.Zone showingZone;
	private bool isPlayingAd;
	private bool didReportReward;

	/// <summary>
	/// Outside the editor, support is read from a newly built Android wrapper given a null
	/// callback; in the editor it is always true.
	/// </summary>
	public static bool IsSupported
	{
		get
		{
			if (!Application.isEditor)
			{
				return new UnityAds.UnityAdsAndroid(null).IsSupported;
			}
			return true;
		}
	}

	public event Action<IAdAdapter, bool, AdManager.Zone> AdAvailabilityChanged = ( a, b, c ) => { };

	public event Action<AdManager.Zone> AdStarted = a => { };
	public event Action<AdManager.Zone> RewardEarned = a => { };
	public event Action<AdManager.Zone> AdFinished = a => { };

	public void Init()
	{
		Debug.Log( "UnityAdsManager.Init" );

		// The coroutine and readyPlacements index placements by zone number, so both enums must
		// have the same length.
		bool ok = (int)PlacementId.count == (int)AdManager.Zone.Count;
		if (!ok)
		{
			throw new Exception( "AdManager.Zone.Count != PlacementId.count" );
		}

		if (!Application.isEditor)
		{
			unityAds = new UnityAds.UnityAdsAndroid(MainThreadQueue.Instance.BeginInvokeOnMainThread);
		}
		if (unityAds == null)
		{
			unityAds = new UnityAdsFake();
		}
		unityAds.AdReady += OnAdReady;
		unityAds.AdStarted += OnAdStarted;
		unityAds.AdFinished += OnAdFinished;
		unityAds.AdClicked += OnAdClicked;

		string gameId;
		switch (Application.platform)
		{
			case RuntimePlatform.IPhonePlayer:
				gameId = "IOS_GAME_ID_PLACEHOLDER";
				break;
			case RuntimePlatform.Android:
				gameId = "ANDROID_GAME_ID_PLACEHOLDER";
				break;
			default:
				gameId = "0";
				break;
		}

		// Started before Initialize, so polling is in place before any ready callback. Its early
		// passes call IsReady for nothing, because every entry is still false.
		Game.Instance.StartCoroutine( CoCheckAdsAvailability() );
		bool testMode = Settings.Instance.LocalSave.IsDebugVideoZoneOn;
		unityAds.Initialize( gameId, testMode );
	}

	public void OnConfigLoaded() { }

	private IEnumerator CoCheckAdsAvailability()
	{
		// AdManager.Zone.count == UnityAdsManager.PlacementId.count
		List<AdManager.Zone> zones = new List<AdManager.Zone>();
		List<string> placementIds = new List<string>();
		for (AdManager.Zone zone = 0; zone < AdManager.Zone.Count; ++zone)
		{
			zones.Add( zone );
			placementIds.Add( ConvertToPlacementId( zone ).ToString() );
		}

		while (true)
		{
			for (int i = 0; i < zones.Count; ++i)
			{
				// True only for placements already reported ready, so only those are polled. For
				// example, once victoryBreak stops being ready, entry 5 turns false and is not
				// checked again until OnAdReady sets it.
				bool hasBecomeUnavailable = readyPlacements[i];
				if (hasBecomeUnavailable)
				{
					var placementId = placementIds[i];
					bool isReady = unityAds.IsReady( placementId );
					if (!isReady)
					{
						readyPlacements[i] = false;
						Debug.LogFormat( "UnityAds placement {0} is NOT ready", placementId );
						RaiseAdAvailabilityChanged( false, zones[i] );
					}
				}
			}

			// Avoid testing availability too often so that UnityAdsAndroid does not spam too heavily with "isReady()" calls.
			yield return new WaitForSecondsRealtime( 0.5f );
		}
	}

	private void OnAdReady( string placementId )
	{
		PlacementId id;
		if (TryParsePlacementId( placementId, out id ))
		{
			if (!readyPlacements[(int)id])
			{
				readyPlacements[(int)id] = true;
				AdManager.Zone zone = ConvertToZone( id );
				RaiseAdAvailabilityChanged( true, zone );
			}
		}
		else
		{
			Plugins.IOSLogger.Log( "UnityAdsManager, unknown placementId: " + placementId );
		}
	}

	private void OnAdStarted( string placementId )
	{
		// Repeated start callbacks are ignored until OnAdFinished clears isPlayingAd.
		if (isPlayingAd) return;

		isPlayingAd = true;
		didReportReward = false;

		AdStarted( showingZone );
	}

	private void OnAdFinished( string placementId, bool shown )
	{
		Plugins.IOSLogger.Log( "UnityAdsManager, OnAdFinished placementId=" + placementId + " shown=" + shown );

		if (shown)
		{
			RaiseRewardEarned();
		}

		isPlayingAd = false;

		AdFinished( showingZone );
	}

	/// <summary>
	/// A click also counts as a reward. didReportReward keeps a click followed by a shown finish to
	/// a single RewardEarned.
	/// </summary>
	private void OnAdClicked( string placementId )
	{
		RaiseRewardEarned();
	}

	private void RaiseRewardEarned()
	{
		if (!didReportReward)
		{
			didReportReward = true;
			RewardEarned( showingZone );
		}
	}

	public void ShowAd( AdManager.Zone zone )
	{
		showingZone = zone;
		PlacementId id = ConvertToPlacementId( zone );
		string placementId = id.ToString();
		unityAds.ShowAd( placementId );
	}

	private void RaiseAdAvailabilityChanged( bool isAvailable, AdManager.Zone zone )
	{
		Debug.LogFormat( "UnityAds zone {0} is{1} available", zone, isAvailable ? string.Empty : " NOT" );
		AdAvailabilityChanged( this, isAvailable, zone );
	}

	private bool TryParsePlacementId( string s, out PlacementId placementId )
	{
		try
		{
			placementId = (PlacementId)Enum.Parse( typeof( PlacementId ), s );
		}
		catch (Exception)
		{
			// count marks failure: Enum.Parse throws for names not in the enum and matches names
			// case-sensitively.
			placementId = PlacementId.count;
			return false;
		}

		return true;
	}

	private AdManager.Zone ConvertToZone( PlacementId placementId )
	{
		switch (placementId)
		{
			case PlacementId.coinsQuest:
				return AdManager.Zone.CoinsQuest;
			case PlacementId.doubleVictoryCoins:
				return AdManager.Zone.Victory;
			case PlacementId.fuel:
				return AdManager.Zone.StaminaQuest;
			case PlacementId.restartMission:
				return AdManager.Zone.RestartMission;
			case PlacementId.skipTimeBoxCoins:
				return AdManager.Zone.SkipTimeBoxCoins;
			case PlacementId.victoryBreak:
				return AdManager.Zone.VictoryBreak;
		}

		throw new ArgumentException( "ConvertToZone placementId: " + placementId );
	}

	private PlacementId ConvertToPlacementId( AdManager.Zone zone )
	{
		// Inverts ConvertToZone by scanning. For example, Zone.StaminaQuest matches at i = 2 and
		// yields fuel, while None and Count match nothing and throw.
		for (int i = 0; i < (int)PlacementId.count; ++i)
		{
			if (ConvertToZone( (PlacementId)i ) == zone)
			{
				return (PlacementId)i;
			}
		}

		throw new ArgumentException( "ConvertToPlacementId zone: " + zone );
	}
}
