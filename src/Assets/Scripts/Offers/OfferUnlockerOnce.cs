/*
 * Allows an offer until its first run passes. It is true with no activations or while a run is in
 * progress, and false afterwards.
 */
using System.Collections.Generic;

public class OfferUnlockerOnce : OfferUnlocker
{
	public OfferUnlockerOnce()
	{ }

	public override void LoadCustomOfferData(CommonReader reader, Dictionary<string, object> config,
			int id, Dictionary<OfferUnlocker, object> data)
	{
		data.Add(this, null);
	}

	public override bool IsOfferUnlocked(Offer offer)
	{
		if(!offer.HaveActivations())
			return true;
		return !offer.IsPassed();
	}
}
