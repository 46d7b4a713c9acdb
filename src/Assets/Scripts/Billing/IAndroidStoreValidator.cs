using System;

namespace Billing
{
	// Checks a Google Play purchase with the receipt validation server before the store finishes it.
	public interface IAndroidStoreValidator
	{
		// callback(answered, isValid): the validation server answered, and the purchase is genuine
		void AddNewTransaction(string transactionId, string product, string token, string payload, Action<bool, bool> callback);
	}
}
