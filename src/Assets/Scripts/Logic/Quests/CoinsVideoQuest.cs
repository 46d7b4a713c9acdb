/*
 * Runs a rewarded-video quest for coins whose payout grows with each claim in a streak. The streak
 * ends after the configured number of claims or on a rejection, and a cooldown then starts from
 * the NTP-based time. While the streak count is zero, the quest is only available once that
 * cooldown has passed. Date and star-total events re-run the availability check, logging only for
 * star changes.
 */
using System;
using UnityEngine;

public class CoinsVideoQuest : VideoQuest
{
	private QuestReward baseReward;
	private QuestReward bonusReward;
	private TimeSpan cooldown;
	private int maxRewardsInARow;

	public CoinsVideoQuest(string questPrefix)
		: base(questPrefix)
	{
		ConfigAndDateLoader.Instance.NTPDateChanged += OnNTPDateChanged;
		MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;

		AdZone = AdManager.Zone.CoinsQuest;
		baseReward = QuestReward.Parse(WebConfigParams.Instance.VideoCoinsReward);
		bonusReward = QuestReward.Parse(WebConfigParams.Instance.VideoCoinsRewardBonus);
		cooldown = WebConfigParams.Instance.VideoCoinsCooldown;
		maxRewardsInARow = WebConfigParams.Instance.VideoCoinsMaxRewardsInARow;
	}

	public int RewardsClaimedInARow { get; private set; }

	public override QuestReward Reward
	{
		// Example: base 10, bonus 5 and two claims in a row give 10 + 5 * 2 = 20.
		get { return baseReward + bonusReward * RewardsClaimedInARow; }
	}

	public override void Dispose()
	{
		ConfigAndDateLoader.Instance.NTPDateChanged -= OnNTPDateChanged;
		MissionsStorage.Instance.TotalEarnedStarsChanged -= OnTotalEarnedStarsChanged;
		base.Dispose();
	}

	void OnNTPDateChanged(DateTime date)
	{
		CheckVideoAvailability(false);
	}

	void OnTotalEarnedStarsChanged(int arg1, int arg2)
	{
		CheckVideoAvailability(true);
	}

	public override bool CheckVideoAvailability(bool log = false)
	{
		return IsVideoAvailable = CheckIsVideoAvailable(log);
	}

	protected override bool CheckIsVideoAvailable(bool log)
	{
		if (NotEnoughStars(log))
			return false;

		if (RewardsClaimedInARow == 0)
		{
			// Duration makes the gap absolute, so a clock moved back still counts as elapsed time.
			TimeSpan passedAfterLastReward = (ConfigAndDateLoader.Instance.NTPBasedDateNotPausable - LastRewardTime).Duration();
			if (passedAfterLastReward < cooldown)
			{
				LogFormatIf(log, "on cooldown, passed {0} < cooldown {1}, remaining {2}", passedAfterLastReward, cooldown, cooldown - passedAfterLastReward);
				return false;
			}
		}

		return base.CheckIsVideoAvailable(log);
	}

	public override QuestReward ClaimReward(bool animate)
	{
		QuestReward reward = base.ClaimReward(animate);

		// The count is raised only after the base claim returns. With a max of 3, the third claim
		// resets the count to 0 and starts the cooldown.
		if (++RewardsClaimedInARow >= maxRewardsInARow)
			StartCooldown();

		return reward;
	}

	public override void Reject()
	{
		// A rejection while a reward still awaits its claim is ignored, so the streak survives.
		if (IsWaitingForClaim)
			return;

		StartCooldown();
	}

	private void StartCooldown()
	{
		RewardsClaimedInARow = 0;
		LastRewardTime = ConfigAndDateLoader.Instance.NTPBasedDateNotPausable;
		CheckVideoAvailability(true);
	}
}
