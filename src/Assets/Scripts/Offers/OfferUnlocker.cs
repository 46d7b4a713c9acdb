/*
 * Base for offer unlock conditions. Subclasses keep per-offer settings in the offer's CustomData
 * under their own instance, and call HaveChanges to make subscribed offers recheck.
 */
using System;
using System.Collections.Generic;

public abstract class OfferUnlocker
{
	public event Action<OfferUnlocker> ExpectChanges = (a) => {};

	public void HaveChanges()
	{
		this.ExpectChanges(this);
	}

	public T GetCustomData<T>(Offer offer)
	{
		return (T)offer.Config.CustomData[this];
	}

	public abstract void LoadCustomOfferData(CommonReader reader, Dictionary<string, object> config,
			int id, Dictionary<OfferUnlocker, object> data);
	public abstract bool IsOfferUnlocked(Offer offer);
}
