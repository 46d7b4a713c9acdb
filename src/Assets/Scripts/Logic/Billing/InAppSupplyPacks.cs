/*
 * Supply pack product; a successful purchase asks the shop for an assistant pack for its
 * ProductId, passing the fixed "shop_box1" tag.
 */
using static ChestPlace;
using UnityEngine;

namespace Billing
{
	public class InAppSupplyPacks : InApp
	{
		public InAppSupplyPacks(ProductId id, string shopProductId) : base(id, shopProductId)
		{
		}

		public override void PurchaseSuccessful()
		{
			global::Shop.Instance.BuyAssistantPack(this.ProductId, "shop_box1");
		}
	}
}
