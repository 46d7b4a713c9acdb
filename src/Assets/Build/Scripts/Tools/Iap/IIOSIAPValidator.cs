/*
 * Checks reachability and validates the iOS app receipt through callbacks, and checks single
 * transaction ids synchronously.
 */
using System;

public interface IIOSIAPValidator
{
    bool IsReachable { get; }
    void CheckReachability(Action<bool> onCompleted);
    bool IsTransactionValid(string transactionId);
    void ValidateAppReceipt(Action<IOSIAPValidator.ValidationResult, IOSIAPValidator.ReceiptType> onCompleted);
}
