/*
 * Coin pack product; a successful purchase asks the shop to grant the coins for its ProductId.
 */
using static ChestPlace;

namespace Billing
{
	public class InAppCoinPacks : InApp
	{
		public InAppCoinPacks(ProductId id, string shopProductId) : base(id, shopProductId)
		{
		}

		public override void PurchaseSuccessful()
		{
			global::Shop.Instance.BuyCoinPack(this.ProductId);
		}
	}
}
