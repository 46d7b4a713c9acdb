using System;

namespace Billing
{
	// The app store as StoreService sees it: prices, payments, restoring purchases. Each platform's store
	// (and StoreFake) derives from it and reports back through the Raise* methods.
	public abstract class IStore : IDisposable
	{
		public enum StoreError
		{
			ErrorOther,
			UserCancelled,
		}

		// productId, formatted price
		public event Action<string, string> ProductInfoReceived = delegate { };
		// productId, transactionId
		public event Action<string, string> ItemPurchased = delegate { };
		// productId, transactionId, error
		public event Action<string, string, StoreError> PaymentFailed = delegate { };
		public event Action RestorePurchasesFinished = delegate { };
		// the store's locale, e.g. "en_US"
		public event Action<string> LocaleLoaded = delegate { };

		public abstract void Dispose();

		public abstract void RequestPrices(string[] ids, bool[] consumableTypes);

		public abstract void CancelRequestPrices();

		public abstract bool CanMakePayments();

		public abstract void RequestPayment(string productId);

		public abstract void FinalizeSuccessfulPayment(string productId, string transactionId);

		public abstract bool CanRestorePurchases();

		public abstract void RestorePurchases();

		protected void RaiseProductInfoReceived(string productId, string formattedPrice)
		{
			ProductInfoReceived(productId, formattedPrice);
		}

		protected void RaiseItemPurchased(string productId, string transactionId)
		{
			ItemPurchased(productId, transactionId);
		}

		protected void RaisePaymentFailed(string productId, string transactionId, StoreError error)
		{
			PaymentFailed(productId, transactionId, error);
		}

		protected void RaiseRestorePurchasesFinished()
		{
			RestorePurchasesFinished();
		}

		protected void RaiseLocaleLoaded(string locale)
		{
			LocaleLoaded(locale);
		}
	}
}
