/*
 * A running offer stays unlocked. Otherwise the offer is blocked while any offer is active, and
 * unlocks once the configured cooldown has passed since the last passed time.
 */
using System;
using System.Collections.Generic;

public class OfferUnlockerCooldown : OfferUnlocker
{
	private class CooldownUnlockerData
	{
		public TimeSpan Cooldown { get; set; }
	}

	public override bool IsOfferUnlocked(Offer offer)
	{
		var customData = this.GetCustomData<CooldownUnlockerData>(offer);
		if(offer.IsOfferInProgress())
		{
			return true;
		}

		if (OffersManager.Instance.GetActiveOffer() != null)
		    return false;

        var lastPassedTime = OffersManager.Instance.GetLastPassedTime();
		var unlockTime = lastPassedTime + customData.Cooldown;
		// Strictly later: with a last pass at 10:00 and a 6 hour cooldown, it unlocks only after
		// 16:00.
		var activeFlag = unlockTime < ConfigAndDateLoader.Instance.NTPBasedDate;
		return activeFlag;
	}

	public override void LoadCustomOfferData(CommonReader reader, Dictionary<string, object> config,
			int id, Dictionary<OfferUnlocker, object> data)
	{
		var customData = new CooldownUnlockerData();
		customData.Cooldown = OffersManager.ParseConfigTime(System.Convert.ToSingle(
				reader.GetValue(config, "offer_" + id + "_cooldown")));
		data.Add(this, customData);
	}
}
