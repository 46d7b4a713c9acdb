/*
 * Abstract base for a store product: it holds the internal id, the store id, a numeric price, a
 * display price string and a consumable flag. Subclasses implement PurchaseSuccessful to grant the
 * bought content.
 */
using System;
using static ChestPlace;
using UnityEngine;

namespace Billing
{
	public abstract class InApp : IDisposable
	{
		public InApp(ProductId id, string shopProductId)
		{
			this.ProductId = id;
			this.ShopProductId = shopProductId;
			// Every product starts as consumable, and only subclasses can change this through the
			// protected setter.
			this.IsConsumable = true;
		}

		public ProductId ProductId { get; set; }

		public string ShopProductId { get; set; }

		public string PriceString
		{
			get
			{
				// When no price text has been set (null or empty), the localized "iap.buy" label
				// is shown instead.
				if (string.IsNullOrEmpty(this.priceStringOverride))
				{
					return global::LocalizationManager.Instance.Get("iap.buy");
				}
				return this.priceStringOverride;
			}
			set
			{
				this.priceStringOverride = value;
			}
		}

		public virtual float Price { get; set; }

		public bool IsConsumable { get; protected set; }

		public abstract void PurchaseSuccessful();

		public virtual void Dispose()
		{
		}

		public override string ToString()
		{
			return string.Concat(new object[]
			{
				"InApp ",
				this.ProductId,
				" ",
				this.ShopProductId
			});
		}

		private string priceStringOverride;
	}
}
