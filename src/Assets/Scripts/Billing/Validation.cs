/*
 * Checks store purchases and server reachability against a remote validation endpoint, using
 * coroutines run on a host MonoBehaviour. AddNewTransaction records each transaction id and, on
 * first sight, posts bundle, product, token and a random salt as JSON. The reply's key is compared
 * with an MD5 of payload, a built-in secret and the salt, and the transaction is marked Valid or
 * Invalid. Results are cached per id, so IsTransactionValid answers from memory. CheckReachability
 * caches a successful answer for five minutes and lets concurrent callers share one request;
 * ValidateAppReceipt reports success at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class AndroidIAPValidator: IIOSIAPValidator, Billing.IAndroidStoreValidator
{
    /// <summary>
    /// An environment variable can override the endpoint, and the same URL serves both reachability
    /// probes and transaction checks.
    /// </summary>
    private static readonly string ValidationURL = Environment.GetEnvironmentVariable("GAME_IAP_VALIDATION_URL") ?? "https://iap-validation.example/prod/c";

    /// <summary>
    /// Product name sent for reachability probes in place of a real product.
    /// </summary>
    private const string CheckProductID = "check";

    public enum ValidationState
    {
        None,
        Valid,
        Invalid,
    }

    /// <summary>
    /// Only the validation key is read from the reply; JsonUtility fills the private serialized
    /// field.
    /// </summary>
    [Serializable]
    private class ValidationData
    {
        [SerializeField]
        private string validationKey;

        public string ValidationKey { get { return validationKey; } }
    }

    [Serializable]
    private class PostData
    {
        [SerializeField]
        private string bundle;
        [SerializeField]
        private string product;
        [SerializeField]
        private string token;
        [SerializeField]
        private string salt;

        private PostData(string bundle, string product, string token, string salt)
        {
            this.bundle = bundle;
            this.product = product;
            this.token = token;
            this.salt = salt;
        }

        /// <summary>
        /// Serializes through JsonUtility to UTF-8 bytes; probes leave token and salt at their null
        /// defaults.
        /// </summary>
        public static byte[] GetBytes(string bundle, string product, string token = null, string salt = null)
        {
            var postData = new PostData(bundle, product, token, salt);
            string json = UnityEngine.JsonUtility.ToJson(postData);
            return Encoding.UTF8.GetBytes(json);
        }
    }

    private string bundleID;
    private MonoBehaviour coroutineParent;
    /// <summary>
    /// State per transaction id: None while a check runs, then Valid or Invalid. Entries are never
    /// removed, so results last for the validator's lifetime.
    /// </summary>
    private Dictionary<string, ValidationState> transactionList = new Dictionary<string, ValidationState>();
    private DateTime expireReachabilityCheckDate;
    private bool isReachable = false;
    /// <summary>
    /// Non-null only while a reachability request runs; other callers wait for it to clear.
    /// </summary>
    private WWW checkReachabilityRequest;

    private const string Part1 = "SECRET_PART1_PLACEHOLDER";
    private const int Part2 = 3;
    private const string Part3 = "SECRET_PART3_PLACEHOLDER";
    private const int ReachabilityInterval = 300; // sec
    private const int SaltLength = 32;
    private RandomNumberGenerator random = RandomNumberGenerator.Create();
    private readonly List<char> alphaNumericChars = new List<char>();

    public AndroidIAPValidator(string bundleID, MonoBehaviour coroutineParent)
    {
        this.bundleID = bundleID;
        this.coroutineParent = coroutineParent;

        // Builds the 62-character salt alphabet: lowercase, then uppercase, then digits.
        alphaNumericChars = new List<char>();
        for (char ch = 'a'; ch <= 'z'; ch++)
        {
            alphaNumericChars.Add(ch);
        }

        for (char ch = 'A'; ch <= 'Z'; ch++)
        {
            alphaNumericChars.Add(ch);
        }

        for (char ch = '0'; ch <= '9'; ch++)
        {
            alphaNumericChars.Add(ch);
        }
    }


    public bool IsReachable
    {
        get
        {
            // True only after a successful check that has not expired; a failed check stays false
            // until retried.
            return isReachable && (DateTime.Now < expireReachabilityCheckDate);
        }
    }

    public void CheckReachability(Action<bool> onCompleted)
    {
        Debug.Log("CheckReachability");

        if (IsReachable)
        {
            Debug.Log("CheckReachability. ok");
            onCompleted(true);
            return;
        }

        coroutineParent.StartCoroutine(CoCheckReachability(onCompleted));
    }

    private IEnumerator CoCheckReachability(Action<bool> onCompleted)
    {
        Debug.Log("CoCheckReachability");
        if (checkReachabilityRequest != null) // already in progress, waiting for it to finish
        {
            while(checkReachabilityRequest != null)
            {
                yield return null;
            }

            Debug.LogFormat("CoCheckReachability. {0}", IsReachable);
            onCompleted(IsReachable);
            yield break;
        }

        var headers = new Dictionary<string, string>();
        headers.Add("Content-type", "application/json");

        checkReachabilityRequest = new WWW(ValidationURL, PostData.GetBytes(bundleID, CheckProductID), headers);
        yield return checkReachabilityRequest;

        // The expiry is set whatever the outcome, but only a 200 status makes IsReachable true.
        expireReachabilityCheckDate = DateTime.Now.AddSeconds(ReachabilityInterval);
        int code = HttpUtils.GetStatusCode(checkReachabilityRequest);
        Debug.LogFormat("CoCheckReachability. code = {0}", code);
        checkReachabilityRequest = null;

        isReachable = code == 200;

        onCompleted(isReachable);
    }

    public void AddNewTransaction(string transactionId, string product, string token, string payload, System.Action<bool, bool> callback)
    {
        // A transaction in state None starts a new check, including one whose check is still
        // running. A decided one answers at once with the cached result.
        if (!transactionList.ContainsKey(transactionId))
        {
            transactionList.Add(transactionId, ValidationState.None);
        }

        if (transactionList[transactionId] == ValidationState.None)
        {   
            coroutineParent.StartCoroutine(CheckTransaction(transactionId, product, token, payload, callback));
        }
        else
        {
            // The first callback flag tells whether the server gave a usable answer, the second
            // whether the transaction is valid.
            callback(true, IsTransactionValid(transactionId));
        }
    }

    public bool IsTransactionValid(string transactionId)
    {
        return transactionList.ContainsKey(transactionId) && (transactionList[transactionId] == ValidationState.Valid);
    }

    public void ValidateAppReceipt(System.Action<IOSIAPValidator.ValidationResult, IOSIAPValidator.ReceiptType> onCompleted)
    {
        // Performs no receipt check. It reports success with a production receipt synchronously,
        // so the caller's callback runs inside this call.
        onCompleted(IOSIAPValidator.ValidationResult.Success, IOSIAPValidator.ReceiptType.Production);
    }


    private IEnumerator CheckTransaction(string transactionId, string product, string token, string payload, System.Action<bool, bool> onComplete)
    {
        Debug.LogFormat("CheckTransaction: {0} | {1}", transactionId, product);

        var salt = GenerateSalt();

        var headers = new Dictionary<string, string>();
        headers.Add("Content-type", "application/json");

        WWW request = new WWW(ValidationURL, PostData.GetBytes(bundleID, product, token, salt), headers);
        yield return request;

        int code = HttpUtils.GetStatusCode(request);
        // A non-200 status marks the transaction Invalid and reports (false, false). Its state is
        // no longer None, so later calls return the cached failure without retrying.
        if (code != 200)
        {
            Debug.LogFormat("Invalid validation response status code:{0}", code);
            transactionList[transactionId] = ValidationState.Invalid;
            onComplete(false, false);
            yield break;
        }

        ValidationData data;
        try
        {
            data = UnityEngine.JsonUtility.FromJson<ValidationData>(request.text);
        }
        catch (Exception e)
        {
            Debug.Log(e);
            transactionList[transactionId] = ValidationState.Invalid;
            onComplete(false, false);
            yield break;
        }
        

        // The secret joins the three constants, and the expected key is the MD5 of payload, secret
        // and salt separated by '|'. A fresh salt per request makes each expected key differ.
        var secret = string.Format("{0}{1}{2}", Part1, Part2, Part3);
        var localValidationString = string.Format("{0}|{1}|{2}", payload, secret, salt);
        var localValidationKey = Utils.StringUtils.GetMD5(localValidationString);

        // Ordinal comparison is case-sensitive, so the server key must match the hash's letter
        // case exactly.
        if (data.ValidationKey.Equals(localValidationKey, StringComparison.Ordinal))
        {
            transactionList[transactionId] = ValidationState.Valid;
        }
        else
        {
            transactionList[transactionId] = ValidationState.Invalid;
        }
        
        onComplete(true, IsTransactionValid(transactionId));
    }

    private string GenerateSalt()
    {
        var sb = new StringBuilder();
        var buffer = new byte[4];
        for (int i = 0; i < SaltLength; ++i)
        {
            random.GetBytes(buffer);
            // Each character takes 4 random bytes as an unsigned int modulo 62; for example 125 %
            // 62 = 1 picks 'b'. 32 characters are drawn.
            int index = (int)(BitConverter.ToUInt32(buffer, 0) % (uint)alphaNumericChars.Count);
            char next = alphaNumericChars[index];
            sb.Append(next);
        }

        return sb.ToString();
    }
}
