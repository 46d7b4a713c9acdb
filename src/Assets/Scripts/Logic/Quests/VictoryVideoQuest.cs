/// <summary>
/// Offers a rewarded video after a mission win that pays a bonus for the mission's first win, for
/// first reaching three stars on it, or both. Each win records the mission and which bonuses apply,
/// then re-checks availability. OnRewardEarned fixes the owed bonuses into saved flags, and
/// ClaimReward clears them after the base claim. The won mission and the can-watch flags are not
/// saved, so after a load the quest stays unavailable until the next win.
/// </summary>
public class VictoryVideoQuest : VideoQuest
{
	private MissionInfo mission;
	private bool canWatchForFirstThreeStars;
	private bool canWatchForFirstVictory;
	private bool needGiveFirstThreeStarsReward;
	private bool needGiveFirstVictoryReward;
	private QuestReward firstThreeStarsRewardConfig;
	private QuestReward firstVictoryRewardConfig;

	public VictoryVideoQuest(string questPrefix)
		: base(questPrefix)
	{
		AdZone = AdManager.Zone.Victory;

		MissionsStorage.Instance.MissionWon += OnMissionWon;

		firstThreeStarsRewardConfig = QuestReward.Parse(WebConfigParams.Instance.VideoRewardFirstThreeStars);
		firstVictoryRewardConfig = QuestReward.Parse(WebConfigParams.Instance.VideoRewardFirstVictory);
	}

	public QuestReward FirstThreeStarsRewardIfCanWatch
	{
		get { return canWatchForFirstThreeStars ? firstThreeStarsRewardConfig.Clone() : null; }
	}

	public QuestReward FirstVictoryRewardIfCanWatch
	{
		get { return canWatchForFirstVictory ? firstVictoryRewardConfig.Clone() : null; }
	}

	public override QuestReward Reward
	{
		get
		{
			if (!IsWaitingForClaim)
				return new QuestReward();

			// With one bonus owed, that bonus is returned alone, and with both they are added.
			// With neither, the result is null.
			var rewardFirstThreeStars = needGiveFirstThreeStarsReward ? firstThreeStarsRewardConfig.Clone() : null;
			var rewardFirstVictory = needGiveFirstVictoryReward ? firstVictoryRewardConfig.Clone() : null;
			if (rewardFirstThreeStars == null)
				return rewardFirstVictory;
			if (rewardFirstVictory == null)
				return rewardFirstThreeStars;
			return rewardFirstThreeStars + rewardFirstVictory;
		}
	}

	public override void Dispose()
	{
		MissionsStorage.Instance.MissionWon -= OnMissionWon;
		base.Dispose();
	}

	void OnMissionWon(int missionId, int stars, int oldStarsRecord, int newStarsRecord)
	{
		mission = MissionsStorage.Instance.GetMission(missionId);

		// Example: old record 0 and new 3 sets both flags; old 2 and new 3 sets only three stars;
		// old 1 and new 2 sets neither, so no video is offered.
		canWatchForFirstThreeStars = newStarsRecord == 3 && oldStarsRecord < 3;
		canWatchForFirstVictory = oldStarsRecord == 0;
		
		CheckVideoAvailability(true);
	}

	public override bool CheckVideoAvailability(bool log = false)
	{
		return IsVideoAvailable = CheckIsVideoAvailable(log);
	}

	protected override bool CheckIsVideoAvailable(bool log)
	{
		if (mission == null)
			return false;

		if (NotEnoughStars(log))
			return false;

		if (!canWatchForFirstThreeStars && !canWatchForFirstVictory)
		{
			LogFormatIf(log, "not first three stars and not first win, mission {0}", mission.Id);
			return false;
		}

		return base.CheckIsVideoAvailable(log);
	}

	public override void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
	{
		base.OnSave(saverLocal, saverServer);
		saverServer.SaveItem(VideoQuestPrefix + "NeedGiveFirstThreeStarsReward", needGiveFirstThreeStarsReward);
		saverServer.SaveItem(VideoQuestPrefix + "NeedGiveFirstVictoryReward", needGiveFirstVictoryReward);
	}

	public override void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
	{
		base.OnLoad(loaderLocal, loaderServer);
		needGiveFirstThreeStarsReward = loaderServer.LoadItem(VideoQuestPrefix + "NeedGiveFirstThreeStarsReward", false);
		needGiveFirstVictoryReward = loaderServer.LoadItem(VideoQuestPrefix + "NeedGiveFirstVictoryReward", false);
	}

	protected override void OnRewardEarned()
	{
		base.OnRewardEarned();
		// Copies the bonuses that applied when the video was earned, so a later win cannot change
		// what this claim pays.
		needGiveFirstThreeStarsReward = canWatchForFirstThreeStars;
		needGiveFirstVictoryReward = canWatchForFirstVictory;
	}

	public override QuestReward ClaimReward(bool animate)
	{
		QuestReward result = base.ClaimReward(animate);
		// Cleared only after the base claim returns, so the owed bonuses are still set while it
		// runs.
		needGiveFirstThreeStarsReward = false;
		needGiveFirstVictoryReward = false;
		return result;
	}
}
