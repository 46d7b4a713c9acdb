/*
 * Shop bundle product. It resolves its ProductId to a shop bundle type once, at construction, and
 * passes that type to the shop when a purchase succeeds.
 */
using System.Collections.Generic;
using static ChestPlace;
using UnityEngine;

namespace Billing
{
	public class InAppShopBundle : InApp
	{
		public InAppShopBundle(ProductId id, string shopProductId) : base(id, shopProductId)
		{
			// An id missing from BundlesProductIds throws KeyNotFoundException here, so each new
			// bundle product needs a row in the table below.
			this.bundleType = InAppShopBundle.BundlesProductIds[id];
		}

		public override void PurchaseSuccessful()
		{
			global::Shop.Instance.BuyShopBundle(this.bundleType);
		}

		private global::Shop.ShopBundleType bundleType;

		/// <summary>
		/// The table is static and shared by all instances and maps eight bundle product ids to
		/// shop bundle types.
		/// </summary>
		public static readonly Dictionary<ProductId, global::Shop.ShopBundleType> BundlesProductIds = new Dictionary<ProductId, global::Shop.ShopBundleType>
		{
			{
				ProductId.StarterPack,
				global::Shop.ShopBundleType.Starter
			},
			{
				ProductId.SwatShopBundle,
				global::Shop.ShopBundleType.Swat
			},
			{
				ProductId.CircusShopBundle,
				global::Shop.ShopBundleType.Circus
			},
			{
				ProductId.CoinsShopBundle1,
				global::Shop.ShopBundleType.CoinsBundle1
			},
			{
				ProductId.CoinsShopBundle2,
				global::Shop.ShopBundleType.CoinsBundle2
			},
			{
				ProductId.CoinsShopBundle3,
				global::Shop.ShopBundleType.CoinsBundle3
			},
			{
				ProductId.CoinsShopBundle4,
				global::Shop.ShopBundleType.CoinsBundle4
			},
			{
				ProductId.CoinsShopBundle5,
				global::Shop.ShopBundleType.CoinsBundle5
			}
		};
	}
}
