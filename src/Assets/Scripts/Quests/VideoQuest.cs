/*
 * Runs a quest whose reward is earned by watching a rewarded ad in one ad zone, then claimed by
 * the player. The constructor subscribes to the save-game and ad singletons, and Dispose removes
 * those subscriptions. PlayVideo sets IsWatching and shows the ad. A matching reward callback
 * marks the quest as waiting for a claim, and the finish callback clears IsWatching. The quest
 * button is active when it is forced on, a claim is pending or a video is available; each of these
 * inputs recomputes it through UpdateQuestButtonState. LastRewardTime and the pending-claim flag
 * are saved under keys built from the quest prefix.
 */
using System;
using Plugins;
using SaveGame;
using UnityEngine;
using Debug = UnityEngine.Debug;

public abstract class VideoQuest : SpecialQuest, IDisposable
{
	/// <summary>
	/// The prefix keeps save keys separate between quests, for example prefix + "LastRewardTime".
	/// </summary>
	public VideoQuest(string questPrefix)
	{
		VideoQuestPrefix = questPrefix;

		// These handlers stay attached to the singletons until Dispose is called.
		SaveGameService.Instance.Loaded += OnSaveGameLoaded;
		AdManager.Instance.RewardEarned += OnRewardEarned;
		AdManager.Instance.AdFinished += OnVideoFinished;
		AdManager.Instance.AdAvailabilityChanged += OnAdAvailabilityChanged;
	}

	public abstract QuestReward Reward { get; }

	protected string VideoQuestPrefix { get; private set; }

	/// <summary>
	/// The events start with empty handlers, so they can be raised without null checks.
	/// </summary>
	public event Action<VideoQuest, bool> QuestButtonStateChanged = (a, b) => { };
	public event Action Claimed = () => { };
	public event Action<bool> VideoAvailabilityChanged = a => { };
	public event Action VideoFinished = () => { };

	public bool IsWaitingForClaim { get; private set; }

	protected DateTime LastRewardTime { get; set; }
	protected AdManager.Zone AdZone { get; set; }
	protected bool IsWatching { get; private set; }

	private bool isVideoAvailable;
	public bool IsVideoAvailable
	{
		get
		{
			return isVideoAvailable;
		}
		protected set
		{
			// Only a real change updates the button and raises VideoAvailabilityChanged, so
			// repeated checks that return the same answer stay silent.
			bool old = isVideoAvailable;
			if (old != value)
			{
				isVideoAvailable = value;
				LogFormatIf(true, "IsVideoAvailable became {0}", value);
				UpdateQuestButtonState();
				RaiseVideoAvailabilityChanged(value);
			}
		}
	}

	private bool isQuestButtonActive;
	public bool IsQuestButtonActive
	{
		get
		{
			return isQuestButtonActive;
		}
		protected set
		{
			if (isQuestButtonActive == value) return;
			isQuestButtonActive = value;
			QuestButtonStateChanged(this, value);
		}
	}

	private bool isQuestButtonStateForcedActive;
	public bool IsQuestButtonStateForcedActive
	{
		protected get
		{
			return isQuestButtonStateForcedActive;
		}
		set
		{
			if (isQuestButtonStateForcedActive == value) return;
			isQuestButtonStateForcedActive = value;
			UpdateQuestButtonState();
		}
	}

	/// <summary>
	/// Subclasses decide availability here; the log flag controls whether the reasons are written
	/// through LogFormatIf.
	/// </summary>
	public abstract bool CheckVideoAvailability(bool log);

	public virtual void Dispose()
	{
		SaveGameService.Instance.Loaded -= OnSaveGameLoaded;
		AdManager.Instance.RewardEarned -= OnRewardEarned;
		AdManager.Instance.AdFinished -= OnVideoFinished;
		AdManager.Instance.AdAvailabilityChanged -= OnAdAvailabilityChanged;
	}

	public virtual void OnSave(ISaver saverLocal, ISaver saverServer)
	{
		// The prefix overload saves the base quest state first. The two fields below go only to
		// the server saver.
		OnSave(VideoQuestPrefix, saverLocal, saverServer);
		saverServer.SaveItem(VideoQuestPrefix + "LastRewardTime", LastRewardTime);
		saverServer.SaveItem(VideoQuestPrefix + "IsWaitingForClaim", IsWaitingForClaim);
	}

	public virtual void OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		OnLoad(VideoQuestPrefix, loaderLocal, loaderServer);
		// If the key is missing, LastRewardTime defaults to DateTime.MinValue and no claim is
		// pending.
		LastRewardTime = loaderServer.LoadItem(VideoQuestPrefix + "LastRewardTime", DateTime.MinValue);
		IsWaitingForClaim = loaderServer.LoadItem(VideoQuestPrefix + "IsWaitingForClaim", false);
	}

	private void OnSaveGameLoaded()
	{
		CheckVideoAvailability(true);
		UpdateQuestButtonState();
	}

	private void OnRewardEarned(AdManager.Zone zone)
	{
		// Callbacks are ignored unless this quest started the ad and the zone matches. This keeps
		// quests that share the ad manager from rewarding each other.
		if (!IsWatching) return;
		if (zone != AdZone) return;

		ResetQuest();
		IsWaitingForClaim = true;
		UpdateQuestButtonState();
		// The reward time uses the non-pausable NTP-based date rather than the device clock.
		LastRewardTime = ConfigAndDateLoader.Instance.NTPBasedDateNotPausable;

		OnRewardEarned();
	}

	protected virtual void OnRewardEarned()
	{
	}

	private void OnVideoFinished(AdManager.Zone zone)
	{
		if (!IsWatching)
		{
			return;
		}

		if (zone != AdZone)
		{
			return;
		}

		// Clearing IsWatching before the availability check lets CheckIsVideoAvailable report the
		// zone again.
		IsWatching = false;
		CheckVideoAvailability(false);
		VideoFinished();
	}

	private void OnAdAvailabilityChanged(bool isAvailable, AdManager.Zone zone)
	{
		if (zone != AdZone)
		{
			return;
		}
		CheckVideoAvailability(true);
	}

	public void PlayVideo()
	{
		if (IsWatching)
		{
			Debug.LogWarning("VideoQuest.PlayVideo, already watching video");
			return;
		}

		if (IsVideoAvailable)
		{
			IsWatching = true;
			AdManager.Instance.ShowAd(AdZone);
			// This runs after IsWatching is set, so a check built on CheckIsVideoAvailable reports
			// false and hides the video while it plays.
			CheckVideoAvailability(false);
		}
		else
		{
			WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get("quest.video.notReady"));
		}
	}

	public virtual QuestReward ClaimReward(bool animate)
	{
		Debug.LogFormat("{0} ClaimReward", GetType());
		// The pending flag is cleared before the reward is given and Claimed is raised, so the
		// same reward can't be claimed twice.
		if (!IsWaitingForClaim) throw new InvalidOperationException("!IsWaitingForClaim");
		var reward = Reward;
		IsWaitingForClaim = false;
		UpdateQuestButtonState();
		reward.Give(animate);
		Claimed();
		return reward;
	}

	protected void RaiseVideoAvailabilityChanged(bool isAvailable)
	{
		VideoAvailabilityChanged(isAvailable);
	}

	protected void LogFormatIf(bool log, string format, params object[] args)
	{
		if (!log)
		{
			return;
		}

		IOSLogger.Log(GetType() + " " + string.Format(format, args));
	}

	/// <summary>
	/// Returns false while an ad is playing or when the ad manager has nothing for AdZone.
	/// </summary>
	protected virtual bool CheckIsVideoAvailable(bool log)
	{
		if (IsWatching)
		{
			LogFormatIf(log, "watching video");
			return false;
		}
		if (!AdManager.Instance.IsAdAvailable(AdZone))
		{
			LogFormatIf(log, "no video for zone {0}", AdZone);
			return false;
		}
		return true;
	}

	protected bool NotEnoughStars(bool log)
	{
		// Example: 12 earned stars against a configured 15 logs the shortfall and returns true.
		int stars = MissionsStorage.Instance.GetTotalEarnedStars();
		int needStars = WebConfigParams.Instance.VideoUnlockStars;
		if (stars < needStars)
		{
			LogFormatIf(log, "need more stars, hasStars {0} < needStars {1}", stars, needStars);
			return true;
		}
		return false;
	}

	protected void UpdateQuestButtonState()
	{
		// Any one of the three inputs keeps the button active.
		IsQuestButtonActive = isQuestButtonStateForcedActive || IsWaitingForClaim || IsVideoAvailable;
	}

	public virtual void Reject()
	{
	}
}
