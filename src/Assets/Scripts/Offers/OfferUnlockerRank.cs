/*
 * Unlocks once the rank stored under offer_<id>_rank has been reached and its reward taken. Each
 * RewardTaken event makes subscribed offers recheck.
 */
using System;
using System.Collections.Generic;

public class OfferUnlockerRank : OfferUnlocker
{
	private class RankUnlockerData
	{
		public int Rank { get; set; }
	}

	public OfferUnlockerRank()
	{
		RankStorage.Instance.RewardTaken += this.HaveChanges;
	}

	public override bool IsOfferUnlocked(Offer offer)
	{
		var customData = this.GetCustomData<RankUnlockerData>(offer);
		return RankStorage.Instance.IsLevelReachedAndRewardTaken(customData.Rank);
	}

	public override void LoadCustomOfferData(CommonReader reader, Dictionary<string, object> config,
			int id, Dictionary<OfferUnlocker, object> data)
	{
		var customData = new RankUnlockerData();
		customData.Rank = System.Convert.ToInt32(reader.GetValue(config, "offer_" + id + "_rank"));
		data.Add(this, customData);
	}
}
