/*
 * Unlocks when the offer whose id is configured under offer_<id>_after has passed, or when that
 * offer's targets are already in the player's collection. Any OffersManager change or newly
 * hireable unit prompts the subscribed offers to recheck.
 */
using System.Collections.Generic;

public class OfferUnlockerAfter : OfferUnlocker
{
	private class AfterUnlockerData
	{
		public int After { get; set; }
	}

	public OfferUnlockerAfter()
	{
		OffersManager.Instance.Changed += this.HaveChanges;
		UnitsManager.Instance.NewUnitCanBeHired += this.NewUnitCanBeHired;
	}

	private void NewUnitCanBeHired(CreatureTemplate.CreatureType unit)
	{
		this.HaveChanges();
	}

	public override void LoadCustomOfferData(CommonReader reader, Dictionary<string, object> config, int id,
			Dictionary<OfferUnlocker, object> data)
	{
		var customData = new AfterUnlockerData();
		// Stores the other offer's id for this offer; the value is converted to an integer.
		customData.After = System.Convert.ToInt32(reader.GetValue(config, "offer_" + id + "_after"));
		data.Add(this, customData);
	}

	public override bool IsOfferUnlocked(Offer offer)
	{
		var customData = this.GetCustomData<AfterUnlockerData>(offer);
		if(OffersManager.Instance.IsOfferPassed(customData.After))
		{
			return true;
		}
		if(OffersManager.Instance.IsOfferTargetsInPlayerCollection(customData.After))
		{
			return true;
		}
		return false;
	}
}
