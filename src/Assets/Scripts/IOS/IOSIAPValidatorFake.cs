/*
 * Stands in for IOSIAPValidator using timed coroutines and no network. Reachability succeeds after
 * 0.1 s, and validation after 0.5 s succeeds unless the non-production fail counter forces a
 * failure. IsTransactionValid accepts any id, but only while the latest validation succeeded.
 */
using System;
using System.Collections;
using UnityEngine;

public class IOSIAPValidatorFake : IIOSIAPValidator
{
	private MonoBehaviour coroutinesParent;
	private IOSIAPValidator.ValidationResult lastResult = IOSIAPValidator.ValidationResult.Cancelled;

	public IOSIAPValidatorFake(MonoBehaviour coroutinesParent)
	{
		this.coroutinesParent = coroutinesParent;
	}

	public bool IsReachable { get; private set; }

	public void CheckReachability(Action<bool> onCompleted)
	{
		Debug.Log("IOSIAPValidatorFake.CheckReachability");
		coroutinesParent.StartCoroutine(CoCheckReachability(onCompleted));
	}

	private IEnumerator CoCheckReachability(Action<bool> onCompleted)
	{
		// After the first check IsReachable stays true, so later calls complete at once.
		if (IsReachable)
		{
			onCompleted(true);
			yield break;
		}

		yield return new WaitForSeconds(0.1f);

		IsReachable = true;
		onCompleted(true);
	}

	public bool IsTransactionValid(string transactionId)
	{
		var result = lastResult == IOSIAPValidator.ValidationResult.Success;

		Debug.Log("IOSIAPValidatorFake.IsTransactionValid returning " + result);

		return result;
	}

	public void ValidateAppReceipt(Action<IOSIAPValidator.ValidationResult, IOSIAPValidator.ReceiptType> onCompleted)
	{
		Debug.Log("IOSIAPValidatorFake.ValidateAppReceipt");
		coroutinesParent.StartCoroutine(CoValidateAppReceipt(onCompleted));
	}

	private IEnumerator CoValidateAppReceipt(Action<IOSIAPValidator.ValidationResult, IOSIAPValidator.ReceiptType> onCompleted)
	{
		// Reset first so that IsTransactionValid returns false during the half-second wait.
		lastResult = IOSIAPValidator.ValidationResult.Cancelled;

		yield return new WaitForSeconds(0.5f);

		IOSIAPValidator.ValidationResult result;

		// Unlike the real validator, the fail counter applies to every receipt outside production,
		// not only to sandbox ones.
		if (!Game.IsProduction && Settings.Instance.LocalSave.FailIAPValidationCounter > 0)
		{
			Debug.Log("IOSIAPValidatorFake, simulating validation fail");
			result = IOSIAPValidator.ValidationResult.Failed;
			Settings.Instance.LocalSave.FailIAPValidationCounter--;
		}
		else
		{
			result = IOSIAPValidator.ValidationResult.Success;
		}

		lastResult = result;

		Debug.Log("IOSIAPValidatorFake.CoValidateAppReceipt returning " + result);

		// The receipt type is always reported as Sandbox.
		onCompleted(result, IOSIAPValidator.ReceiptType.Sandbox);
	}
}
