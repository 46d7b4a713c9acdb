// Stand-in for the Google Play billing bridge (Google's in-app payment service): not rebuilt, so it answers unpaid: no prices come back and a purchase request is cancelled, granting nothing. Only a test may let it take a payment (PaysForTests), and then the receipt validator still decides.
using System;
using UnityEngine;

namespace Billing
{
	public class AndroidStore : IStore
	{
		private readonly Action<Action> invokeOnMainThread;
		private readonly IAndroidStoreValidator validator;
		private readonly bool isSandbox;

		// productId, transactionId, price, currency, isSandbox: a purchase the validator confirmed.
		public event Action<string, string, string, string, bool> OnItemPurchasedAndroid = delegate { };

		// Set by tests only (off by default): a purchase request is paid, and goes to the validator as a new transaction.
		public static bool PaysForTests { get; set; }

		// Google Play's record of the purchases it took: the developer payload of a purchase token, as the receipt
		// validation server looks it up.
		private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> payloads = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();

		public static string DeveloperPayload(string token)
		{
			string payload;
			return payloads.TryGetValue(token, out payload) ? payload : null;
		}

		// invokeOnMainThread: how the billing service's answers reach the main thread; isSandbox: test payments.
		public AndroidStore(Action<Action> invokeOnMainThread, IAndroidStoreValidator validator, bool isSandbox)
		{
			this.invokeOnMainThread = invokeOnMainThread;
			this.validator = validator;
			this.isSandbox = isSandbox;
		}

		public override void Dispose()
		{
		}

		// The billing service is not reachable: no product info comes back.
		public override void RequestPrices(string[] ids, bool[] consumableTypes)
		{
			Debug.Log("AndroidStore.RequestPrices: billing service not reachable, no prices");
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
			if (!PaysForTests)
			{
				Debug.Log("AndroidStore.RequestPayment " + productId + ": not paid, purchase cancelled");
				invokeOnMainThread(() => RaisePaymentFailed(productId, string.Empty, StoreError.UserCancelled));
				return;
			}

			string transactionId = "GPA.test-" + Guid.NewGuid().ToString("N");
			string token = Guid.NewGuid().ToString("N");
			string payload = Guid.NewGuid().ToString("N");
			payloads[token] = payload;
			// callback(answered, valid): the validation server answered, and said the purchase is genuine.
			validator.AddNewTransaction(transactionId, productId, token, payload, (answered, valid) => invokeOnMainThread(() =>
			{
				if (answered && valid)
				{
					OnItemPurchasedAndroid(productId, transactionId, string.Empty, string.Empty, isSandbox);
					RaiseItemPurchased(productId, transactionId);
				}
				else
				{
					RaisePaymentFailed(productId, transactionId, StoreError.ErrorOther);
				}
			}));
		}

		// Consumes the purchase; the stand-in keeps none.
		public override void FinalizeSuccessfulPayment(string productId, string transactionId)
		{
		}

		// Google Play restores purchases by itself.
		public override bool CanRestorePurchases()
		{
			return false;
		}

		public override void RestorePurchases()
		{
			invokeOnMainThread(RaiseRestorePurchasesFinished);
		}
	}
}
