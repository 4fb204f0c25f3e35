/*
 * Validates Android purchases by posting purchase data as JSON to a remote gateway and checking a
 * key in its reply. CheckReachability posts a check request and caches a 200 answer for five
 * minutes, and a call made while a check is in flight waits for that check instead of sending
 * another. AddNewTransaction registers each transaction id in a dictionary as None and starts
 * CheckTransaction while the state is None. Once the state has moved on, later calls are answered
 * at once from the dictionary. CheckTransaction sends a fresh random salt, then recomputes an MD5
 * key from payload, the assembled secret and that salt and compares it with the server's key. All
 * coroutines run on the MonoBehaviour given to the constructor.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine.Networking;
using System.Text;

public class AndroidIAPValidator : IIOSIAPValidator, Billing.IAndroidStoreValidator
{
    #region Json model
    /// <summary>
    /// Shape of the server's reply; JsonUtility fills the private serialized field by its name, so
    /// validationKey must match the reply's JSON key exactly.
    /// </summary>
    [Serializable]
    private class ValidationData
    {
        [SerializeField]
        private string validationKey;
        public string ValidationKey { get { return validationKey; } }
    }

    /// <summary>
    /// Request body; JsonUtility writes the private [SerializeField] fields, so their names are the
    /// JSON keys the gateway reads.
    /// </summary>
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
        [SerializeField]
        private string originalJson;
        [SerializeField]
        private string signature;
        [SerializeField]
        private string userId;
        [SerializeField]
        private string productId;

        private PostData(string bundle, string product, string token,
              string salt, string originalJson, string signature, string productId)
        {
            this.bundle = bundle;
            this.product = product;
            this.token = token;
            this.salt = salt;
            this.originalJson = originalJson;
            this.signature = signature;
            // The user id is read from SyncManager when the message is built, not passed by the
            // caller.
            this.userId = SyncManager.Instance.UserId;
            this.productId = productId;
        }

        /// <summary>
        /// The reachability check passes only bundle, product and productId and leaves the other
        /// optional fields at their null defaults.
        /// </summary>
        public static byte[] GetBytes(string bundle, string product, string token = null,
              string salt = null, string originalJson = null, string signature = null, string productId = null)
        {
            PostData message = new PostData(bundle, product, token,
                salt, originalJson, signature, productId);

            string json = JsonUtility.ToJson(message);

            return Encoding.UTF8.GetBytes(json);
        }
    }
    #endregion

    #region Constants

    private const string ValidationURL = "https://iap-gateway.example/prod/c";
    /// <summary>
    /// Product value sent by the reachability check in place of a purchased product.
    /// </summary>
    private const string CheckProductID = "check";

    /// <summary>
    /// The three parts are joined in CheckTransaction as Part1, then Part2 written as decimal
    /// digits, then Part3, to form the secret used in the key.
    /// </summary>
    private const string Part1 = "SECRET_PART_1";

    private const int Part2 = 3;

    private const string Part3 = "SECRET_PART_3";

    /// <summary>
    /// Seconds a reachability result stays cached: a check that finishes at time T is reused until
    /// T plus five minutes.
    /// </summary>
    private const int ReachabilityInterval = 300;
    /// <summary>
    /// Number of characters in each salt, and also the number of random bytes drawn for it.
    /// </summary>
    private const int SaltLength = 32;
    /// <summary>
    /// None means a transaction has not been resolved yet, or its check is still in flight.
    /// </summary>
    public enum ValidationState
    {
        None,
        Valid,
        Invalid,
    }
    #endregion

    #region Variables
    /// <summary>
    /// Holds the 62 characters a-z, A-Z and 0-9 in that order, filled in the constructor and
    /// indexed by GenerateSalt.
    /// </summary>
    private readonly List<char> alphaNumericChars;
    private string bundleID;
    private MonoBehaviour coroutineParent;
    private DateTime expireReachabilityCheckDate;
    /// <summary>
    /// Keyed by transaction id, and no entries are ever removed, so each resolved state lasts as
    /// long as this object.
    /// </summary>
    private Dictionary<string, ValidationState> transactionList;
    private bool isReachable;
    private RandomNumberGenerator random;
    /// <summary>
    /// Non-null only while a reachability request is in flight; CoCheckReachability uses it to make
    /// overlapping callers wait.
    /// </summary>
    private UnityWebRequest checkReachabilityRequest;
    #endregion

    #region Properties

    /// <summary>
    /// The expiry starts at DateTime.MinValue, so this is false until a check has returned 200, and
    /// it turns false again five minutes after that check.
    /// </summary>
    public bool IsReachable {
        get { return isReachable && DateTime.Now < expireReachabilityCheckDate; }
    }

    #endregion
    public AndroidIAPValidator(string bundleID, MonoBehaviour coroutineParent)
    {
        this.bundleID = bundleID;
        this.coroutineParent = coroutineParent;
        alphaNumericChars = new List<char>();

        for (char c = 'a'; c <= 'z'; c++)
        {
            alphaNumericChars.Add(c);
        }
        for (char c = 'A'; c <= 'Z'; c++)
        {
            alphaNumericChars.Add(c);
        }
        for (char c = '0'; c <= '9'; c++)
        {
            alphaNumericChars.Add(c);
        }
        transactionList = new Dictionary<string, ValidationState>();
        random = RandomNumberGenerator.Create();
    }
    #region Public

    /// <summary>
    /// From the cache, onCompleted runs before this method returns; otherwise it runs later on the
    /// coroutine parent.
    /// </summary>
    public void CheckReachability(string productId, Action<bool> onCompleted)
    {
        Debug.Log("CheckReachability");
        if (IsReachable)
        {
            Debug.Log("CheckReachability. ok");
            Analytics.Instance.LogEventPurchaseInfo("CheckReachability", "Сached value");
            onCompleted(true);
            return;
        }
        coroutineParent.StartCoroutine(CoCheckReachability(productId, onCompleted));
    }

    private IEnumerator CoCheckReachability(string productId, Action<bool> onCompleted)
    {
        Debug.Log("CoCheckReachability");
        // Another check is running: poll once per frame until it clears the field, then report its
        // outcome rather than send a second request.
        if (checkReachabilityRequest != null)
        {
            Analytics.Instance.LogEventPurchaseInfo("CheckReachability", "Dublicate request");
            while (checkReachabilityRequest != null)
            {
                yield return null;
            }
            Debug.LogFormat("CoCheckReachability. {0}", IsReachable);
            onCompleted(IsReachable);
            yield break;
        }
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Content-type", "application/json");

        byte[] rawData = PostData.GetBytes(bundleID, CheckProductID, productId: productId);
        checkReachabilityRequest =
             new UnityWebRequest(ValidationURL, UnityWebRequest.kHttpVerbPOST,
                        null, new UploadHandlerRaw(rawData)
                        { contentType= "application/json" });

        // The field is cleared inside this block only after isReachable has been set, so waiting
        // callers always read the new result.
        using(UnityWebRequest request = checkReachabilityRequest)
        {
            yield return request.SendWebRequest();
            // The expiry is refreshed even when the check fails; IsReachable stays false in that
            // case because isReachable is false.
            expireReachabilityCheckDate = DateTime.Now.AddSeconds(ReachabilityInterval);

            long code = request.responseCode;
            Analytics.Instance.LogEventPurchaseInfo("CheckReachability", $"responseCode = {request.responseCode}");
            Debug.LogFormat("CoCheckReachability. code = {0}", code);
            // Only exactly 200 counts as reachable, so any other status, including 0 when no
            // response arrived, does not.
            isReachable = code == 200;
            checkReachabilityRequest = null;
        }
        onCompleted(isReachable);
    }

    /// <summary>
    /// The callback's first argument is whether a usable reply was received, and the second is
    /// whether the transaction is valid.
    /// </summary>
    public void AddNewTransaction(string transactionId, string product, string token, string payload,
        string originalJson, string signature, Action<bool, bool> callback)
    {
        if (!transactionList.ContainsKey(transactionId))
        {
            transactionList.Add(transactionId, ValidationState.None);
        }
        // Only an unresolved transaction triggers a network check; a transaction already marked
        // Valid or Invalid skips straight to the cached answer.
        if (transactionList[transactionId] == ValidationState.None)
        {
            coroutineParent.StartCoroutine(CheckTransaction(transactionId, product, token, payload,
                originalJson, signature, callback));
        }
        else
        {
            // Resolved earlier, so this answers at once from the dictionary; a transaction marked
            // Invalid, including one that failed on an HTTP error, is not sent again.
            callback(true, IsTransactionValid(transactionId));
        }
    }

    /// <summary>
    /// False for unknown ids and for ids still None or marked Invalid.
    /// </summary>
    public bool IsTransactionValid(string transactionId)
    {
        return transactionList.ContainsKey(transactionId) && transactionList[transactionId] == ValidationState.Valid;
    }

    /// <summary>
    /// Android has no app receipt to check here: this replies at once with Success and Production.
    /// </summary>
    public void ValidateAppReceipt(Action<IOSIAPValidator.ValidationResult,
            IOSIAPValidator.ReceiptType> onCompleted)
    {
        onCompleted(IOSIAPValidator.ValidationResult.Success, IOSIAPValidator.ReceiptType.Production);
    }
    #endregion

    #region Requests
    /// <summary>
    /// Any non-200 status or unparsable reply marks the transaction Invalid and calls back (false,
    /// false); otherwise the keys are compared and it calls back (true, valid).
    /// </summary>
    private IEnumerator CheckTransaction(string transactionId, string product, string token, string payload,
        string originalJson, string signature, Action<bool, bool> onComplete)
    {
        Debug.LogFormat("CheckTransaction: {0} | {1} | {2} | {3}",
            transactionId, product, token, payload);
        // A new salt for each request; the expected key below is computed with this same salt, so
        // the server's key must have been produced for this request.
        string salt = GenerateSalt();
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Content-type", "application/json");

        Analytics.Instance.LogEventPurchaseInfo("Validation request", $"Product:{product} token:{token} salt:{salt} originalJson:{originalJson}", true);
        // The product name is sent both as product and as productId.
        WWW request = new WWW(ValidationURL, PostData.GetBytes(bundleID, product, token,
              salt, originalJson, signature, product), headers);
        yield return request;

        int code = HttpUtils.GetStatusCode(request);
        if (code != 200)
        {
            Analytics.Instance.LogEventPurchaseInfo("Validation failed", $"Response code:{code}");
Debug.LogFormat("Invalid validation response status code:{0}", code);
            transactionList[transactionId] = ValidationState.Invalid;
            onComplete(false, false);
            yield break;
        }

        ValidationData data;
        try
        {
            Analytics.Instance.LogEventPurchaseInfo("Validation answer", $"Answer:{request.text}");
            // JsonUtility throws on malformed JSON, and the catch below turns that into Invalid
            // with a (false, false) callback.
            data = JsonUtility.FromJson<ValidationData>(request.text);

        }
        catch (Exception e)
        {
            Analytics.Instance.LogEventPurchaseInfo("Validation failed", "Invalid json");
            Debug.Log(e);
            transactionList[transactionId] = ValidationState.Invalid;
            onComplete(false, false);
            yield break;
        }

        string secret = string.Format("{0}{1}{2}", Part1, Part2, Part3);

        // For example, payload "p" and salt "s" give "p|" + secret + "|s" as the hash input.
        string keyIn = string.Format("{0}|{1}|{2}", payload, secret, salt);
        string key = Utils.StringUtils.GetMD5(keyIn);

        // Ordinal comparison, so the server's key must match GetMD5's output character for
        // character, including letter case.
        if (data.ValidationKey.Equals(key, StringComparison.Ordinal))
        {
            Analytics.Instance.LogEventPurchaseInfo("Validation successed", string.Empty);
            transactionList[transactionId] = ValidationState.Valid;
        }
        else
        {
            Analytics.Instance.LogEventPurchaseInfo("Validation failed", "Invalid key");
            transactionList[transactionId] = ValidationState.Invalid;
        }
        // Called with true whether or not the key matched; the second argument carries the
        // verdict.
        onComplete(true, IsTransactionValid(transactionId));
    }

    #endregion

    #region Private Methods
    /// <summary>
    /// Each random byte picks a character by modulo 62; for example, byte 200 gives 200 % 62 = 14,
    /// which is 'o', and byte 62 wraps to 'a'.
    /// </summary>
    private string GenerateSalt()
    {
        StringBuilder sb = new StringBuilder();
        byte[] randomBytes = new byte[SaltLength];
        random.GetBytes(randomBytes);
        for (int i = 0; i < SaltLength; i++)
        {
            char charToAdd = alphaNumericChars[randomBytes[i] % alphaNumericChars.Count];
            sb.Append(charToAdd);
        }
        return sb.ToString();
    }
    #endregion
}
