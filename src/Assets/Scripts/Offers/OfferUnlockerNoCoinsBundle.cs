/*
 * Unlocks only while the shop's active bundle is not in the random coins bundle category. The
 * category is cached at construction and refreshed on each shop check, which also makes offers
 * recheck.
 */
using System.Collections.Generic;

public class OfferUnlockerNoCoinsBundle : OfferUnlocker
{
	private bool wasShopBundle;

    public OfferUnlockerNoCoinsBundle()
	{
		this.wasShopBundle = Shop.GetShopBundleCategory(Shop.Instance.ActiveShopBundle)
				== Shop.ShopBundleCategory.RandomCoinsBundle;
		Shop.Instance.ActiveShopBundleChecked += this.OnActiveShopBundleChecked;
    }

	private void OnActiveShopBundleChecked()
	{
		this.wasShopBundle = Shop.GetShopBundleCategory(Shop.Instance.ActiveShopBundle)
				== Shop.ShopBundleCategory.RandomCoinsBundle;
		this.HaveChanges();
    }

	public override bool IsOfferUnlocked(Offer offer)
	{
		return !this.wasShopBundle;
    }

	public override void LoadCustomOfferData(CommonReader reader, Dictionary<string, object> config,
			int id, Dictionary<OfferUnlocker, object> data)
	{
		// No per-offer settings, but an entry is still added under this instance.
		data.Add(this, null);
    }
}
