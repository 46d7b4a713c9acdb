/// <summary>
/// Reward kinds, numbered from Coins at 0 through BuffImprovedGenerator at 8.
/// </summary>
public enum RewardType
{
	Coins = 0,
	Experience,
	Badges,
	Stamina,
	Packs,
	Items,
	Buffs,
	BuffEnhancedTeam,
	BuffImprovedGenerator,
}
