/*
 * Validates the App Store receipt through a remote server and remembers the transaction ids of the
 * last accepted receipt. CheckReachability reuses a successful ping for five minutes.
 * ValidateAppReceipt posts the receipt with a fresh random salt, and the reply is accepted only if
 * its trailing SHA-256 hex digest matches a hash of the JSON body, that salt and the secret
 * string. The JSON is then checked for status, bundle id and environment, and its in_app ids
 * replace validTransactionIds, which IsTransactionValid searches. The reachabilityRequest and
 * validationRequest fields coordinate overlapping coroutines.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using Utils;
using Plugins;

// server validation of ios purchase receipts
public class IOSIAPValidator : IIOSIAPValidator
{
    /// <summary>
    /// Sandbox is chosen only by ParseJson, when the environment field equals "Sandbox"; other
    /// results default to Production.
    /// </summary>
    public enum ReceiptType { Production, Sandbox }
    /// <summary>
    /// Cancelled is reported when a newer call replaced this request, or when a request is in
    /// flight and the receipt equals the last accepted one. Failed covers HTTP, digest, parsing and
    /// receipt-content errors.
    /// </summary>
    public enum ValidationResult { Success, Failed, Cancelled }

    private static readonly TimeSpan CheckTimeInterval = TimeSpan.FromMinutes(5);
    /// <summary>
    /// This value is also used as the digest length: SHA-256 yields 32 bytes, matching the salt's
    /// 32 characters.
    /// </summary>
    private const int SaltLength = 32;

    private readonly string appBundleID;
    private readonly string secret;
    private bool isReachable;
    private DateTime lastReachabilityCheckDate = DateTime.MinValue;
    /// <summary>
    /// Non-null while a reachability ping is in flight; other callers poll it each frame instead of
    /// starting a second request.
    /// </summary>
    private WWW reachabilityRequest;
    private List<string> validTransactionIds = new List<string>();
    /// <summary>
    /// The request currently awaited; a newer call overwrites it so the older coroutine can see it
    /// was superseded.
    /// </summary>
    private WWW validationRequest;
    private string lastReceiptBase64 = string.Empty;
    private readonly List<char> alphaNumericChars = new List<char>();
    private RandomNumberGenerator random = RandomNumberGenerator.Create();
    private MonoBehaviour coroutineParent;

    public IOSIAPValidator(string appBundleID, MonoBehaviour coroutineParent)
    {
        this.appBundleID = appBundleID;
        this.coroutineParent = coroutineParent;
        this.secret = new StringBuilder("VALIDATION_SECRET_PART_1").Append("VALIDATION_SECRET_PART_2").ToString();

        // Salt alphabet of 62 characters: a-z at 0-25, A-Z at 26-51, 0-9 at 52-61.
        alphaNumericChars = new List<char>();
        for(char c = 'a'; c <= 'z'; c++)
            alphaNumericChars.Add(c);
        for (char c = 'A'; c <= 'Z'; c++)
            alphaNumericChars.Add(c);
        for (char c = '0'; c <= '9'; c++)
            alphaNumericChars.Add(c);
    }

    public bool IsReachable
    {
        // Needs the last ping to have returned 200 and that ping to be under five minutes old.
        // Duration() makes a clock set backwards count as elapsed time too.
        get { return isReachable && (DateTime.Now - lastReachabilityCheckDate).Duration() < CheckTimeInterval; }
    }

    private static string GetReachabilityURL()
    {
        // The GAME_IOS_IAP_URL environment variable, when set, overrides the built-in server
        // address.
        return Environment.GetEnvironmentVariable("GAME_IOS_IAP_URL") ?? "https://v2.torralio.example";
    }

    private static string GetValidationURL()
    {
        return GetReachabilityURL() + "/prilevio";
    }
    
    public void CheckReachability(Action<bool> onCompleted)
    {
        if (IsReachable)
        {
            onCompleted(true);
            return;
        }

        coroutineParent.StartCoroutine(CoCheckReachability(onCompleted));
    }

    private IEnumerator CoCheckReachability(Action<bool> onCompleted)
    {
        // A ping is already in flight: wait for it to clear and report its outcome instead of
        // issuing a duplicate.
        if (reachabilityRequest != null)
        {
            while (reachabilityRequest != null)
            {
                yield return null;
            }
            onCompleted(IsReachable);
            yield break;
        }

        reachabilityRequest = new WWW(GetReachabilityURL());
        yield return reachabilityRequest;
        lastReachabilityCheckDate = DateTime.Now;
        var code = HttpUtils.GetStatusCode(reachabilityRequest);
        reachabilityRequest = null;
        isReachable = code == 200;
        onCompleted(isReachable);
    }

    public void ValidateAppReceipt(Action<ValidationResult, ReceiptType> onCompleted)
    {
        var receiptBase64 = IOSNSBundle.GetBase64EncodedAppStoreReceipt();
        // With no local receipt, the method logs and returns without calling onCompleted.
        if (string.IsNullOrEmpty(receiptBase64))
        {
            Log("StoreService.ValidateAppReceipt, empty receipt");
            return;
        }

        // print 
        var splitString = StringUtils.SplitString(receiptBase64, 750);
        // The receipt was split into 750-character chunks, so each log call carries one piece.
        Log("StoreService.ValidateAppReceipt, receipt:");
        for (var i = 0; i < splitString.Length; i++)
            Log(splitString[i]);

        coroutineParent.StartCoroutine(CoValidateAppReceipt(receiptBase64, onCompleted));
    }

    private IEnumerator CoValidateAppReceipt(string receiptBase64, Action<ValidationResult, ReceiptType> onCompleted)
    {
        // Validation waits for any reachability ping in flight to finish, but it does not itself
        // require reachability.
        while (reachabilityRequest != null)
        {
            yield return null;
        }

        // cancel previous request if new receipt came
        if (validationRequest != null)
        {
            // The comparison, which ignores case, uses lastReceiptBase64; that field holds the
            // last accepted receipt, not the one currently in flight.
            if (receiptBase64.Equals(lastReceiptBase64, StringComparison.OrdinalIgnoreCase))
            {
                onCompleted(ValidationResult.Cancelled, ReceiptType.Production);
                yield break;
            }

            Log("CoValidateAppReceipt, cancelling previous validation request because there is new receipt");
            validationRequest.Dispose();
            validationRequest = null;
        }

        var form = new WWWForm();
        form.AddField("receipt", receiptBase64, Encoding.UTF8);

        var salt = GenerateSalt();
        form.AddField("salt", salt);

        // Assigning the shared field marks this as the newest request; a later call may dispose
        // and replace it while this coroutine waits.
        var request = new WWW(GetValidationURL(), form);
        validationRequest = request;
        yield return request;

        // Another call took over validationRequest, so this result is discarded as Cancelled.
        if (validationRequest != request)
        {
            onCompleted(ValidationResult.Cancelled, ReceiptType.Production);
            yield break;
        }

        validationRequest = null;
        var code = HttpUtils.GetStatusCode(request);
        if (code != 200)
        {
            Log(string.Format("CoValidateAppReceipt failed, HTTP code {0}, response {1}", code, 
                request.text));
            onCompleted(ValidationResult.Failed, ReceiptType.Production);
            yield break;
        }

        Log("CoValidateAppReceipt, response: " + request.text);

        var responseBytes = request.bytes;

        // The body is JSON followed immediately by 64 hex characters of digest; a 200-byte reply
        // means 136 bytes of JSON.
        if (responseBytes.Length < 66)    // 2 bytes json '{}' + 64 bytes hash
        {
            onCompleted(ValidationResult.Failed, ReceiptType.Production);
            yield break;
        }

        string hashStringSentByServer;

        try
        {
            hashStringSentByServer = Encoding.UTF8.GetString(responseBytes,
                responseBytes.Length - 64, 64);
        }
        catch (Exception e)
        {
            Log("CoValidateAppReceipt, hashStringSentByServer UTF8 exception: " + e);
            onCompleted(ValidationResult.Failed, ReceiptType.Production);
            yield break;
        }

        var hashSentByServer = new byte[SaltLength];
        if (!StringUtils.HexStringToByteArray(hashStringSentByServer, ref hashSentByServer))
        {
            Log("CoValidateAppReceipt, HexStringToByteArray(hashStringSentByServer) failed");
            onCompleted(ValidationResult.Failed, ReceiptType.Production);
            yield break;
        }

        var jsonLengthBytes = responseBytes.Length - 64;
        var secretLengthBytes = Encoding.UTF8.GetByteCount(this.secret);

        // The hash input is the JSON bytes, then the 32 salt bytes (ASCII, so one byte per
        // character), then the UTF-8 secret. For 136 bytes of JSON and an S-byte secret, the
        // buffer is 168 + S bytes.
        var bufferToCalcHash = new byte[jsonLengthBytes + SaltLength + secretLengthBytes];
        var bufferPos = 0;

        Buffer.BlockCopy(responseBytes, 0, bufferToCalcHash, 0, jsonLengthBytes);
        bufferPos += jsonLengthBytes;
        Buffer.BlockCopy(Encoding.UTF8.GetBytes(salt), 0, bufferToCalcHash, bufferPos, SaltLength);
        bufferPos += SaltLength;
        Buffer.BlockCopy(Encoding.UTF8.GetBytes(this.secret), 0, bufferToCalcHash, bufferPos, secretLengthBytes);

        var sha = SHA256.Create();
        var calculatedHash = sha.ComputeHash(bufferToCalcHash);

        if (!hashSentByServer.SequenceEqual(calculatedHash))
        {
            Log(string.Format("CoValidateAppReceipt, hashes did not match {0} {1}", hashStringSentByServer, calculatedHash.ByteArrayToHexString()));
            onCompleted(ValidationResult.Failed, ReceiptType.Production);
            yield break;
        }

        string jsonString;

        try
        {
            jsonString = Encoding.UTF8.GetString(responseBytes, 0, jsonLengthBytes);
        }
        catch (Exception e)
        {
            Log("CoValidateAppReceipt, UTF8 exception: " + e);
            onCompleted(ValidationResult.Failed, ReceiptType.Production);
            yield break;
        }

        List<string> newTransactionIds;
        ReceiptType receiptType;
        
        if (!ParseJson(jsonString, out newTransactionIds, out receiptType))
        {
            onCompleted(ValidationResult.Failed, receiptType);
            yield break;
        }

        // The stored ids are replaced only here, so a failed validation keeps the previous
        // receipt's ids usable.
        validTransactionIds.Clear();
        validTransactionIds.AddRange(newTransactionIds);

        Log("CoValidateAppReceipt success, transactions in receipt: " + string.Join(" ", validTransactionIds.ToArray()));

        lastReceiptBase64 = receiptBase64;

        // Outside production, sandbox receipts can be forced to fail while
        // FailIAPValidationCounter is positive; each forced failure decrements it, and the ids
        // have already been stored above.
        if (!Game.IsProduction && receiptType == ReceiptType.Sandbox && Settings.Instance.LocalSave.FailIAPValidationCounter > 0)
        {
            Settings.Instance.LocalSave.FailIAPValidationCounter--;
            Log("IOSIAPValidator, simulating validation fail, new counter value is " + Settings.Instance.LocalSave.FailIAPValidationCounter);
            onCompleted(ValidationResult.Failed, receiptType);
            yield break;
        }

        onCompleted(ValidationResult.Success, receiptType);
    }

    /// <summary>
    /// Checks in order: the integer status must be 0, then receipt must be an object whose
    /// bundle_id matches appBundleID ignoring case. Any failure there returns false, while in_app
    /// is optional.
    /// </summary>
    private bool ParseJson(string jsonString, out List<string> transactionIds, out ReceiptType receiptType)
    {
        transactionIds = new List<string>();
        receiptType = ReceiptType.Production;

        Newtonsoft.Json.Linq.JObject jobject = null;
        
        try
        {
            jobject = Newtonsoft.Json.Linq.JObject.Parse(jsonString);
        }
        catch (Exception e)
        {
            Log("CoValidateAppReceipt.ParseJson, json parse error: " + e.Message);
            return false;
        }

        // status

        Newtonsoft.Json.Linq.JToken jstatus;

        if (!jobject.TryGetValue("status", out jstatus) || jstatus.Type != Newtonsoft.Json.Linq.JTokenType.Integer)
        {
            return false;
        }

        var receiptStatusCode = Convert.ToInt64(((Newtonsoft.Json.Linq.JValue)jstatus).Value);

        // Status 21007 is rejected here; according to the log message, the server is expected to
        // deal with it.
        if(receiptStatusCode == 21007)
        {
            Log("CoValidateAppReceipt.ParseJson, code 21007 is expected to be handled by server");
            return false;
        }

        if (receiptStatusCode != 0)
        {
            Log("CoValidateAppReceipt.ParseJson failed, receipt status: " + receiptStatusCode);
            return false;
        }

        // environment
        Newtonsoft.Json.Linq.JToken jtoken;
        if (jobject.TryGetValue("environment", out jtoken) && jtoken.Type == Newtonsoft.Json.Linq.JTokenType.String)
        {
            var environment = jtoken.ToString();
            if (environment.Equals("Sandbox"))
            {
                receiptType = ReceiptType.Sandbox;
            }
        }

        // receipt

        if (!jobject.TryGetValue("receipt", out jtoken) || jtoken.Type != Newtonsoft.Json.Linq.JTokenType.Object)
        {
            return false;
        }

        var jreceipt = (Newtonsoft.Json.Linq.JObject)jtoken;

        // bundle_id

        if (!jreceipt.TryGetValue("bundle_id", out jtoken) || jtoken.Type != Newtonsoft.Json.Linq.JTokenType.String)
        {
            return false;
        }

        var jbundleId = jtoken.ToString();

        if (!appBundleID.Equals(jbundleId, StringComparison.OrdinalIgnoreCase))
        {
            Log("CoValidateAppReceipt.ParseJson failed, bundleId mismatch: " + jbundleId);
            return false;
        }

        // in_app

        if (!jreceipt.TryGetValue("in_app", out jtoken) || jtoken.Type != Newtonsoft.Json.Linq.JTokenType.Array)
        {
            // A receipt without an in_app array is still accepted, with an empty id list.
            return true;
        }

        var jInAppArray = (Newtonsoft.Json.Linq.JArray)jtoken;

        foreach (var item in jInAppArray)
        {
            // Entries that are not objects, or that lack a string transaction_id, are skipped
            // instead of failing the receipt; duplicate ids are kept.
            if (item.Type != Newtonsoft.Json.Linq.JTokenType.Object)
                continue;

            var jInApp = (Newtonsoft.Json.Linq.JObject)item;

            if (!jInApp.TryGetValue("transaction_id", out jtoken) || jtoken.Type != Newtonsoft.Json.Linq.JTokenType.String)
                continue;

            var transactionId = jtoken.ToString();
            transactionIds.Add(transactionId);
        }

        return true;
    }

    public bool IsTransactionValid(string transactionId)
    {
        // Case-insensitive linear search over the ids of the last accepted receipt; before any
        // success it returns false.
        var t = validTransactionIds.Find(t2 => t2.Equals(transactionId, StringComparison.OrdinalIgnoreCase));

        return t != null;
    }

    private string GenerateSalt()
    {
        var sb = new StringBuilder();
        var randomBytes = new byte[SaltLength];
        random.GetBytes(randomBytes);
        for (var i = 0; i < SaltLength; i++)
        {
            // Each random byte maps modulo 62: byte 200 gives index 14, 'o', and byte 255 gives
            // index 7, 'h'.
            var c = alphaNumericChars[randomBytes[i] % alphaNumericChars.Count];
            sb.Append(c);
        }

        return sb.ToString();
    }
    private void Log(string message)
    {
        if (Game.IsAppStore)
            Debug.Log(message);
        else
            IOSLogger.Log(message);
    }
}
