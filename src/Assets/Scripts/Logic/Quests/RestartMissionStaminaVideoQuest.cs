/// <summary>
/// Offers a restart-mission ad with an empty quest prefix and a reward re-parsed from the stamina
/// config on every read. It needs enough stars and then defers to the base check.
/// </summary>
public class RestartMissionStaminaVideoQuest : VideoQuest
{
	public RestartMissionStaminaVideoQuest()
		: base(string.Empty)
	{
		AdZone = AdManager.Zone.RestartMission;
	}

	public override QuestReward Reward
	{
		get { return QuestReward.Parse(WebConfigParams.Instance.VideoStaminaReward); }
	}

	public override bool CheckVideoAvailability(bool log = false)
	{
		return IsVideoAvailable = CheckIsVideoAvailable(log);
	}

	protected override bool CheckIsVideoAvailable(bool log)
	{
		if (NotEnoughStars(log))
			return false;

		return base.CheckIsVideoAvailable(log);
	}
}
