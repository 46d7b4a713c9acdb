/*
 * Picks one ad adapter when the remote config arrives, relays its start, reward, finish and
 * availability callbacks to its own events, and offers IsAdAvailable and ShowAd to callers. Init
 * must run first, because it subscribes OnConfigLoaded to the config loader. Until that handler
 * creates an adapter, no zone is available and ShowAd returns false. Ready zones are kept in
 * AdAdapterInfo.ReadyZones. Availability events are held back until the config has been handled,
 * then replayed once for each ready zone. Audio is paused while an ad runs, and the reward is
 * reported at most once per ad.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class AdManager
{
	public enum Zone
	{
		/// <summary>
		/// Set to -1 so that Count equals the number of real zones (six) and loops can run from
		/// zero up to Count.
		/// </summary>
		None = -1,
		CoinsQuest,
		Victory,
		StaminaQuest,
		RestartMission,
		SkipTimeBoxCoins,
		VictoryBreak,
		Count
	}

	public delegate void AdAvailabilityChangedDelegate( bool isAvailable, Zone zone );

	private enum AdapterType
	{
		None,
		UnityAds
	}

	public event Action<Zone> AdStarted = a => { };
	public event Action<Zone> RewardEarned = a => { };
	public event Action<Zone> AdFinished = a => { };
	public event AdAvailabilityChangedDelegate AdAvailabilityChanged = (a, b) => { };

	public UnityAdsManager UnityAdsManager { get; private set; }
	public static AdManager Instance { get { return instance; } }

	private static AdManager instance = new AdManager();

	private bool isConfigLoaded;

	private AdapterType activeAdapterType;
	private IAdAdapter activeAdapter;
	private AdAdapterInfo activeAdapterInfo;

	private bool didSuspendAudio;
	private bool didEarnReward;

	public void Init()
	{
		// Makes the instance that receives Init the one returned by Instance, replacing the
		// statically created one.
		instance = this;
		ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;

		AdBreakManager.Instance.Init();
	}

	private IAdAdapter CreateAdapter( AdapterType type )
	{
		switch (type)
		{
			case AdapterType.UnityAds:
				return UnityAdsManager = new UnityAdsManager();

			default:
				throw new Exception( "CreateAdapter " + type );
		}
	}

	public void OnConfigLoaded()
	{
		// Holds the non-zero weight of each supported adapter type. An unsupported platform or a
		// zero weight leaves the type out, and an empty list falls through to None below.
		SortedList<AdapterType, int> weights = new SortedList<AdapterType, int>();

		int adWeightUnityAds = WebConfigParams.Instance.AdWeightUnityAds;
		if (UnityAdsManager.IsSupported && adWeightUnityAds != 0)
		{
			weights[AdapterType.UnityAds] = adWeightUnityAds;
		}

		if (weights.Count == 0 || weights.Values.Sum() == 0)
		{
			activeAdapterType = AdapterType.None;
			Debug.Log( "AdManager.OnConfigLoaded, weight sum is 0" );
		}
		else if (weights.Count == 1)
		{
			activeAdapterType = weights.Keys[0];
			Debug.Log( "AdManager.OnConfigLoaded, single adapterType: " + activeAdapterType );
		}
		else
		{
			activeAdapterType = DropManager.GenerateDrop( weights.Count, i => weights.Keys[i], i => weights.Values[i] );
			Debug.Log( "AdManager.OnConfigLoaded, chosen adapterType: " + activeAdapterType );
		}

		if (activeAdapterType == AdapterType.None) return;

		activeAdapter = CreateAdapter( activeAdapterType );
		activeAdapterInfo = new AdAdapterInfo();

		// Handlers and activeAdapterInfo are set up before Init because the adapter may report
		// ready zones during Init. Those reports fill ReadyZones but raise nothing while
		// isConfigLoaded is still false, so the loop below replays them.
		activeAdapter.AdStarted += OnAdStarted;
		activeAdapter.RewardEarned += OnRewardEarned;
		activeAdapter.AdFinished += OnAdFinished;
		activeAdapter.AdAvailabilityChanged += OnAdAvailabilityChanged;
		activeAdapter.Init();
		activeAdapter.OnConfigLoaded();
		isConfigLoaded = true;

		// notify after config is loaded
		for (Zone zone = 0; zone < Zone.Count; ++zone)
		{
			if (IsAdAvailable( zone ))
			{
				RaiseAdAvailabilityChanged( true, zone );
			}
		}
	}

	private void OnAdStarted( Zone zone )
	{
		SuspendAudio();
		// Reset for each ad, so OnRewardEarned lets at most one reward through for this ad.
		didEarnReward = false;
		AdStarted( zone );
	}

	private void OnRewardEarned( Zone zone )
	{
		if (!didEarnReward)
		{
			didEarnReward = true;
			RewardEarned( zone );
		}
	}

	private void OnAdFinished( Zone zone )
	{
		AdFinished( zone );
		ResumeAudio();

		if (!Application.isEditor)
		{
			var network = "Unity";
			var extendedParam = 0;
			if (zone == AdManager.Zone.CoinsQuest)
			{
				extendedParam = SpecialQuestManager.Instance.CoinsVideo.RewardsClaimedInARow;
			}

			// didEarnReward still holds this ad's result here, because it is only reset when the
			// next ad starts.
			Analytics.Instance.LogEventVideoWatched( network, zone.ToString(), didEarnReward, extendedParam );
		}
	}

	private void OnAdAvailabilityChanged( IAdAdapter adapter, bool isAvailable, Zone zone )
	{
		// Availability is compared before and after the ReadyZones update. A repeated ready report
		// for a zone already listed changes nothing and returns early, so listeners only hear
		// actual transitions.
		bool wasAvailable = IsAdAvailable( zone );

		bool didRaise = false;
		List<Zone> zones = activeAdapterInfo.ReadyZones;
		if (isAvailable)
		{
			if (!zones.Contains( zone ))
			{
				zones.Add( zone );
				didRaise = true;
			}
		}
		else
		{
			if (zones.Remove( zone ))
			{
				didRaise = true;
			}
		}

		if (!didRaise) return;

		bool isAvailableNow = IsAdAvailable( zone );
		if (wasAvailable != isAvailableNow)
		{
			RaiseAdAvailabilityChanged( isAvailableNow, zone );
		}
	}

	public bool IsAdAvailable( Zone zone )
	{
		return activeAdapter != null && activeAdapterInfo.CanShowAd( zone );
	}

	public bool ShowAd( Zone zone )
	{
		bool canShowAd = IsAdAvailable( zone );
		if (!canShowAd)
		{
			Debug.LogWarning( "AdManager.ShowAd, ad is not ready" );
			return false;
		}

		activeAdapter.ShowAd( zone );
		return true;
	}

	private void RaiseAdAvailabilityChanged( bool isAvailable, Zone zone )
	{
		if (!isConfigLoaded) return;
		Debug.LogFormat( "AdManager.AdAvailabilityChanged zone {0}: {1}", zone, isAvailable );
		AdAvailabilityChanged( isAvailable, zone );
	}

	private void SuspendAudio()
	{
		// The flag pairs each pause with a single resume, so a second start without a finish does
		// not raise the suspend counter twice.
		if (!didSuspendAudio)
		{
			AudioPlayer.Instance.PauseMusic();
			SoundManager.Instance.IncreaseSuspendSoundsCounter();
			didSuspendAudio = true;
		}
	}

	private void ResumeAudio()
	{
		if (didSuspendAudio)
		{
			AudioPlayer.Instance.ResumeMusic();
			SoundManager.Instance.DecreaseSuspendSoundsCounter();
			didSuspendAudio = false;
		}
	}

	private class AdAdapterInfo
	{
		public List<Zone> ReadyZones { get; private set; }
		public int Weight { get; set; }

		public AdAdapterInfo()
		{
			ReadyZones = new List<Zone>();
		}

		public bool CanShowAd( Zone zone )
		{
			return ReadyZones.Contains( zone );
		}
	}
}
