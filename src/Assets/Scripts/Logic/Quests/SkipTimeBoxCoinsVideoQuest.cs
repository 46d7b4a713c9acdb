/*
 * Offers a rewarded video that speeds up the coins time box instead of paying a reward of its own.
 * It is available only with enough stars, a finished box tutorial and the speed-up box in the
 * Opening state. It is also unavailable during the cooldown that follows each configured number of
 * views. The view counter and cooldown start go to the server save under the quest prefix, and
 * box, tutorial, star and date events re-run the check.
 */
using System;

public class SkipTimeBoxCoinsVideoQuest : VideoQuest
{
	private int configViewLimit;
	private TimeSpan configCooldown;

	private DateTime cooldownStartTime;
	private int viewCounter;

	public SkipTimeBoxCoinsVideoQuest(string questPrefix) : base(questPrefix)
	{
		configViewLimit = WebConfigParams.Instance.VideoBoxCountView;
		configCooldown = WebConfigParams.Instance.VideoBoxCooldown;

		AdZone = AdManager.Zone.SkipTimeBoxCoins;
		
		MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
		TimeBoxes.Instance.TutorialCompleted += OnBoxesTutorialCompleted;
		TimeBoxes.Instance.BoxStateChanged += OnBoxStateChanged;
		ConfigAndDateLoader.Instance.NTPDateChanged += OnNTPDateChanged;
	}

	public override QuestReward Reward
	{
		get { return new QuestReward(); }
	}

	public override void Dispose()
	{
		MissionsStorage.Instance.TotalEarnedStarsChanged -= OnTotalEarnedStarsChanged;
		TimeBoxes.Instance.TutorialCompleted -= OnBoxesTutorialCompleted;
		TimeBoxes.Instance.BoxStateChanged -= OnBoxStateChanged;
		ConfigAndDateLoader.Instance.NTPDateChanged -= OnNTPDateChanged;
		base.Dispose();
	}

	public override void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
	{
		base.OnSave(saverLocal, saverServer);
		saverServer.SaveItem(VideoQuestPrefix + "cooldownStartTime", cooldownStartTime);
		saverServer.SaveItem(VideoQuestPrefix + "viewCounter", viewCounter);
	}

	public override void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
	{
		base.OnLoad(loaderLocal, loaderServer);
		cooldownStartTime = loaderServer.LoadItem(VideoQuestPrefix + "cooldownStartTime", DateTime.MinValue);
		viewCounter = loaderServer.LoadItem(VideoQuestPrefix + "viewCounter", 0);
	}

	public override bool CheckVideoAvailability(bool log = false)
	{
		return IsVideoAvailable = CheckIsVideoAvailable(log);
	}

	protected override bool CheckIsVideoAvailable(bool log)
	{
		if (NotEnoughStars(log))
			return false;

		if (!TimeBoxes.Instance.IsTutorialDone)
		{
			LogFormatIf(log, "box tutorial is not done");
			return false;
		}

		var box = TimeBoxes.Instance.BoxInfoWithSpeedUp;
		if (box == null || box.State != TimeBoxes.BoxState.Opening)
		{
			LogFormatIf(log, "box is not opening");
			return false;
		}

		if (CheckIfOnCooldown(log))
			return false;

		return base.CheckIsVideoAvailable(log);
	}

	private bool CheckIfOnCooldown(bool log)
	{
		// Below the view limit there is no cooldown. Once the elapsed time reaches the cooldown,
		// the counter is reset here, so this check also changes state. Example with limit 3 and a
		// 1 h cooldown, third view at 12:00: at 12:30 it is on cooldown with 30 min left, and at
		// 13:00 the counter goes back to 0.
		if (viewCounter < configViewLimit)
			return false;

		var passedAfterStartCooldown = (ConfigAndDateLoader.Instance.NTPBasedDate - cooldownStartTime).Duration();
		if (passedAfterStartCooldown >= configCooldown)
		{
			viewCounter = 0;
			return false;
		}

		LogFormatIf(log, "on cooldown, passed {0} < cooldown {1}, remaining {2}", passedAfterStartCooldown, configCooldown, configCooldown - passedAfterStartCooldown);
		return true;
	}

	public override QuestReward ClaimReward(bool animate)
	{
		// Throws unless a reward awaits its claim, before any counter or box change.
		if (!IsWaitingForClaim)
			throw new InvalidOperationException("!IsWaitingForClaim");


		// The cooldown start is stamped on the view that reaches the limit.
		if (++viewCounter >= configViewLimit)
			cooldownStartTime = ConfigAndDateLoader.Instance.NTPBasedDate;

		TimeBoxes.Instance.SpeedUpCoinsBox();
		
		return base.ClaimReward(animate);
	}

	private void OnTotalEarnedStarsChanged(int arg1, int arg2)
	{
		CheckVideoAvailability(true);
	}

	private void OnBoxesTutorialCompleted()
	{
		CheckVideoAvailability(true);
	}

	private void OnBoxStateChanged(TimeBoxInfo box)
	{
		// Events for other boxes are ignored.
		if(box == TimeBoxes.Instance.BoxInfoWithSpeedUp)
			CheckVideoAvailability(true);
	}

	private void OnNTPDateChanged(DateTime date)
	{
		CheckVideoAvailability(false);
	}
}
