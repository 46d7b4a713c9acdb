// Stand-in for the App Store (StoreKit) bridge (Apple's in-app payment service): not rebuilt, so it answers unpaid: no prices come back, a purchase request is cancelled and grants nothing, nothing is restored.
using System;

namespace Billing
{
	public class StoreIOS : IStore
	{
		// Before a purchase is reported: the app receipt is to be checked.
		public event Action BeforeItemPurchasedIos = delegate { };
		// productId, price, currency, transactionId, isRestored
		public event Action<string, string, string, string, bool> ItemPurchasedIos = delegate { };

		public override void Dispose()
		{
		}

		public override void RequestPrices(string[] ids, bool[] consumableTypes)
		{
		}

		public override void CancelRequestPrices()
		{
		}

		public override bool CanMakePayments()
		{
			return true;
		}

		public override void RequestPayment(string productId)
		{
			RaisePaymentFailed(productId, string.Empty, StoreError.UserCancelled);
		}

		public override void FinalizeSuccessfulPayment(string productId, string transactionId)
		{
		}

		public override bool CanRestorePurchases()
		{
			return true;
		}

		public override void RestorePurchases()
		{
			RaiseRestorePurchasesFinished();
		}
	}
}
