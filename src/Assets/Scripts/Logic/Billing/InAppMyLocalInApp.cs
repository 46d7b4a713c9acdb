/*
 * Product whose price and formatted price text are fixed in its constructor, so it needs no price
 * from a store.
 */
using UnityEngine;

namespace Billing
{
	public class InAppMyLocalInApp : InApp
	{
		public InAppMyLocalInApp(ProductId id, string shopProductId) : base(id, shopProductId)
		{
			this.Price = 100500f;
			this.PriceString = FxMoneyFormatter.FormatMoney((int)this.Price, false);
		}

		public override void PurchaseSuccessful()
		{
		}
	}
}
