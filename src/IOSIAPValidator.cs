/*
 * Validates the app-store receipt through a remote service and keeps the transaction ids that the
 * last accepted receipt contains. ValidateAppReceipt reads the encoded receipt, logs it and starts
 * CoValidateAppReceipt, which posts the receipt, a random salt and any known user ids as a form.
 * The reply is JSON followed by a 64-character hex SHA-256. That hash must equal the hash of the
 * JSON bytes, salt and secret before the JSON is parsed and validTransactionIds is replaced.
 * Reachability is a GET cached for five minutes, and a pending check holds validation back until
 * it finishes.
 */
using Leaderboards;
using Newtonsoft.Json.Linq;
using Plugins;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Utils;

public class IOSIAPValidator : IIOSIAPValidator
{
    /// <summary>
    /// Cancelled is reported when a newer call has taken over the request, or when a pending call
    /// is repeated with the last accepted receipt.
    /// </summary>
    public enum ValidationResult
    {
        Success,
        Failed,
        Cancelled
    }

    public enum ReceiptType
    {
        Production,
        Sandbox
    }

    // ================================================================================
    #region Constants

    private const int SaltLength = 32;

    /// <summary>
    /// How long a successful reachability check stays valid.
    /// </summary>
    private static readonly TimeSpan CheckTimeInterval = TimeSpan.FromMinutes(5);

    #endregion

    // ================================================================================
    #region Variables

    private readonly string appBundleID;
    private readonly List<char> alphaNumericChars = new List<char>();
    /// <summary>
    /// Built in the constructor and appended after the salt when the reply hash is recomputed.
    /// </summary>
    private readonly string secret;

    private bool isReachable;
    private DateTime lastReachabilityCheckDate = DateTime.MinValue;
    private UnityWebRequest reachabilityRequest;
    private UnityWebRequest validationRequest;
    private MonoBehaviour coroutineParent;
    private List<string> validTransactionIds = new List<string>();
    /// <summary>
    /// Receipt from the last successful validation; it is compared with a new call's receipt only
    /// while another validation is pending.
    /// </summary>
    private string lastReceiptBase64 = string.Empty;
    private RandomNumberGenerator random = RandomNumberGenerator.Create();

    #endregion

    // ================================================================================
    #region Properties

    public bool IsReachable
    {
        // Duration() takes the absolute difference, so the five-minute window also holds if the
        // clock moves backwards.
        get { return isReachable && (DateTime.Now - lastReachabilityCheckDate).Duration() < CheckTimeInterval; }
    }

    #endregion

    // ================================================================================
    #region Constructor

    public IOSIAPValidator(string appBundleID, MonoBehaviour coroutineParent)
    {
        this.appBundleID = appBundleID;
        this.coroutineParent = coroutineParent;

        StringBuilder sb = new StringBuilder();
        // The secret is the two parts joined with nothing between them.
        sb.Append("SECRET_PART_1")
            .Append("SECRET_PART_2");
        secret = sb.ToString();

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
    }

    // ================================================================================
    #endregion

    // ================================================================================
    #region Static Methods

    private static string GetReachabilityURL()
    {
        return "https://v2.validation.example";
    }

    private static string GetValidationURL()
    {
        return "https://v2.validation.example/prilevio";
    }

    #endregion

    // ================================================================================
    #region Public Methods

    public void CheckReachability(string productId, Action<bool> onCompleted)
    {
        if (IsReachable)
        {
            onCompleted(true);
            return;
        }

        coroutineParent.StartCoroutine(CoCheckReachability(onCompleted));
    }

    public void ValidateAppReceipt(Action<ValidationResult, ReceiptType> onCompleted)
    {
        // An empty receipt returns before any request starts and without invoking onCompleted.
        string receiptBase64 = IOSNSBundle.GetBase64EncodedAppStoreReceipt();
        if (string.IsNullOrEmpty(receiptBase64))
        {
            Log("StoreService.ValidateAppReceipt, empty receipt");
            return;
        }

        var chunks = receiptBase64.SplitString(750);
        Log("StoreService.ValidateAppReceipt, receipt:");
        for (int i = 0; i < chunks.Length; i++)
        {
            Log(chunks[i]);
        }

        coroutineParent.StartCoroutine(CoValidateAppReceipt(receiptBase64, onCompleted));
    }


    /// <summary>
    /// Linear ordinal search over the ids from the last successful validation; an empty list
    /// answers false for every id.
    /// </summary>
    public bool IsTransactionValid(string transactionId)
    {
        var found = validTransactionIds.Find((string t) => { return t.Equals(transactionId, StringComparison.Ordinal); });
        return found != null;
    }

    #endregion

    // ================================================================================
    #region Coroutines

    private IEnumerator CoCheckReachability(Action<bool> onCompleted)
    {
        // A check is already running: wait each frame for it to finish, then report its result
        // instead of sending another GET.
        if (reachabilityRequest != null)
        {
            while (reachabilityRequest != null)
            {
                yield return null;
            }
            onCompleted(IsReachable);
            yield break;
        }

        long code = 0;
        reachabilityRequest = UnityWebRequest.Get(GetReachabilityURL());
        using (UnityWebRequest request = reachabilityRequest)
        {
            yield return request.SendWebRequest();
            // The time is recorded even on failure; IsReachable stays false then because
            // isReachable is set from the code below.
            lastReachabilityCheckDate = DateTime.Now;

            code = request.responseCode;

            reachabilityRequest = null;
        }

        isReachable = code == 200;
        onCompleted(isReachable);
    }

    private IEnumerator CoValidateAppReceipt(string receiptBase64, Action<ValidationResult, ReceiptType> onCompleted)
    {
        // Validation waits until any reachability check has finished.
        while (reachabilityRequest != null)
        {
            yield return null;
        }

        if (validationRequest != null)
        {
            // Compared with the last successfully validated receipt: an identical receipt leaves
            // the pending request running and cancels this call.
            bool validationReceiptSame = receiptBase64.Equals(lastReceiptBase64, StringComparison.Ordinal);
            if (validationReceiptSame)
            {
                onCompleted(ValidationResult.Cancelled, ReceiptType.Production);
                yield break;
            }
            else
            {
                //trying to request receipt validation while one previous request has not got response,
                //it means we have new receiptBase64 and should cancel the previous request
                Log("CoValidateAppReceipt, cancelling previous validation request because there is new receipt");
                // Aborting makes the older coroutine resume; it then sees that validationRequest
                // no longer refers to its request and reports Cancelled.
                validationRequest.Abort();
                validationRequest = null;
            }
        }



        // Every salt character is ASCII, so its UTF-8 form is exactly SaltLength bytes, which the
        // buffer copy below relies on.
        string salt = GenerateSalt();

        List<IMultipartFormSection> formData = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("receipt", receiptBase64),
            new MultipartFormDataSection("salt", salt),
        };

        // Only user ids that are non-empty are added as form fields.
        AddUserIds(formData);

        validationRequest = UnityWebRequest.Post(GetValidationURL(), formData);
        byte[] responseBytes;
        using (UnityWebRequest request = validationRequest)
        {
            yield return request.SendWebRequest();
            // A mismatch means a newer call replaced or aborted this request, so this caller gets
            // Cancelled and leaves the shared state to the newer call.
            if (validationRequest != request)
            {
                onCompleted(ValidationResult.Cancelled, ReceiptType.Production);
                yield break;
            }

            // Cleared before the status is checked, so a later call is not treated as overlapping
            // even when this one fails.
            validationRequest = null;

            long code = request.responseCode;
            if (code != 200)
            {
                Log($"CoValidateAppReceipt failed, HTTP code {code}, response {request.downloadHandler.text}");
                onCompleted(ValidationResult.Failed, ReceiptType.Production);
                yield break;
            }

            Log($"CoValidateAppReceipt, response: " + request.downloadHandler.text);
            responseBytes = request.downloadHandler.data;
        }

        // Anything that passes leaves at least 2 bytes of JSON ahead of the 64-byte hash text.
        if (responseBytes.Length < 66)
        {
            onCompleted(ValidationResult.Failed, ReceiptType.Production);
            yield break;
        }

        string hashStringSentByServer;
        try
        {
            hashStringSentByServer = Encoding.UTF8.GetString(responseBytes, responseBytes.Length - 64, 64);
        }
        catch (Exception e)
        {
            Log("CoValidateAppReceipt, hashStringSentByServer UTF8 exception: " + e);
            onCompleted(ValidationResult.Failed, ReceiptType.Production);
            yield break;
        }

        // 32 bytes is the size of a SHA-256 digest, which the 64 hex characters decode into.
        byte[] hashSentByServer = new byte[32];
        if (!Utils.StringUtils.HexStringToByteArray(hashStringSentByServer, ref hashSentByServer))
        {
            Log("CoValidateAppReceipt, HexStringToByteArray(hashStringSentByServer) failed");
            onCompleted(ValidationResult.Failed, ReceiptType.Production);
            yield break;
        }

        // For a 100-byte reply, bytes 0 to 35 are JSON and bytes 36 to 99 are the hash text; the
        // buffer then holds 36 JSON bytes, 32 salt bytes and the secret's bytes.
        int jsonLengthBytes = responseBytes.Length - 64;
        int secretLengthBytes = Encoding.UTF8.GetByteCount(secret);
        byte[] bufferToCalcHash = new byte[jsonLengthBytes + SaltLength + secretLengthBytes];

        int bufferPos = 0;
        Buffer.BlockCopy(responseBytes, 0, bufferToCalcHash, 0, jsonLengthBytes);

        bufferPos += jsonLengthBytes;
        Buffer.BlockCopy(Encoding.UTF8.GetBytes(salt), 0, bufferToCalcHash, bufferPos, SaltLength);

        bufferPos += SaltLength;
        Buffer.BlockCopy(Encoding.UTF8.GetBytes(secret), 0, bufferToCalcHash, bufferPos, secretLengthBytes);

        var sha = SHA256.Create();
        byte[] calculatedHash = sha.ComputeHash(bufferToCalcHash);

        // SequenceEqual compares all 32 bytes in order; any difference rejects the whole reply
        // before the JSON is read.
        if (!hashSentByServer.SequenceEqual(calculatedHash))
        {
            Log($"CoValidateAppReceipt, hashes did not match {hashStringSentByServer} {Utils.StringUtils.ByteArrayToHexString(calculatedHash)}");
            onCompleted(ValidationResult.Failed, ReceiptType.Production);
            yield break;
        }

        string jsonString;
        try
        {
            // The JSON is decoded only after its hash has matched.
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
            // receiptType may already be Sandbox here if parsing got as far as the environment
            // field.
            onCompleted(ValidationResult.Failed, receiptType);
            yield break;
        }

        // The ids replace the list rather than being merged into it, so an id missing from the new
        // receipt stops being valid.
        validTransactionIds.Clear();
        validTransactionIds.AddRange(newTransactionIds);
        Log("CoValidateAppReceipt success, transactions in receipt: " + string.Join(" ", validTransactionIds.ToArray()));
        lastReceiptBase64 = receiptBase64;

        // In non-production sandbox runs a positive counter forces one failure and is decremented.
        // The id list and lastReceiptBase64 have already been updated at this point.
        if (!Game.IsProduction && receiptType == ReceiptType.Sandbox && Settings.Instance.LocalSave.FailIAPValidationCounter > 0)
        {
            Settings.Instance.LocalSave.FailIAPValidationCounter--;
            Log("IOSIAPValidator, simulating validation fail, new counter value is " + Settings.Instance.LocalSave.FailIAPValidationCounter);
            onCompleted(ValidationResult.Failed, receiptType);
            yield break;
        }

        onCompleted(ValidationResult.Success, receiptType);
    }

    #endregion

    // ================================================================================
    #region Private Methods

    private void AddUserIds(List<IMultipartFormSection> formData)
    {
        AddUserId(formData, "userId", SyncManager.Instance.UserId);
        AddUserId(formData, "gameCenterId", LeaderboardService.Instance.PlayerId);
        AddUserId(formData, "facebookId", FacebookManager.FbLogin.UserId);
        AddUserId(formData, "cognitoId", AWSCognito.Instance.IdentityId);
    }

    private void AddUserId(List<IMultipartFormSection> formData, string key, string userId)
    {
        if (!string.IsNullOrEmpty(userId))
        {
            formData.Add(new MultipartFormDataSection(key, userId));
        }
    }

    /// <summary>
    /// Returns false on unparsable JSON, a non-integer or non-zero status, or a missing receipt
    /// object or bundle_id. It also returns false when bundle_id differs from this app's id. A
    /// missing in_app array is success with no ids. Array elements that are not objects or lack a
    /// string transaction_id are skipped.
    /// </summary>
    private bool ParseJson(string jsonString, out List<string> transactionIds, out ReceiptType receiptType)
    {
        transactionIds = new List<string>();
        receiptType = ReceiptType.Production;

        JObject jsonObject = null;
        try
        {
            jsonObject = JObject.Parse(jsonString);
        }
        catch (Exception e)
        {
            Log("CoValidateAppReceipt.ParseJson, json parse error: " + e.Message);
            return false;
        }

        // status should be zero, otherwise a receipt is invalid
        JToken jToken;
        if (!jsonObject.TryGetValue("status", out jToken) || jToken.Type != JTokenType.Integer)
        {
            return false;
        }

        long status = System.Convert.ToInt64(((JValue)jToken).Value);

        // see https://developer.apple.com/documentation/storekit/skreceiptrefreshrequest/formatting_the_status_codes

        if (status == 21007)
        {
            // handled by the validation server
            Log("CoValidateAppReceipt.ParseJson, code 21007 is expected to be handled by server");
            return false;
        }

        if (status != 0)
        {
            Log("CoValidateAppReceipt.ParseJson failed, receipt status: " + status);
            return false;
        }

        // Only the exact, case-sensitive value "Sandbox" changes the type; a missing or different
        // environment keeps Production.
        if (jsonObject.TryGetValue("environment", out jToken) && jToken.Type == JTokenType.String)
        {
            string environment = jToken.ToString();
            if (environment.Equals("Sandbox"))
            {
                receiptType = ReceiptType.Sandbox;
            }
        }

        if (!jsonObject.TryGetValue("receipt", out jToken) || jToken.Type != JTokenType.Object)
        {
            return false;
        }

        JObject receiptItem = (JObject)jToken;

        if (!receiptItem.TryGetValue("bundle_id", out jToken) || jToken.Type != JTokenType.String)
        {
            return false;
        }

        string bundleId = jToken.ToString();
        if (!appBundleID.Equals(bundleId, StringComparison.Ordinal))
        {
            Log("CoValidateAppReceipt.ParseJson failed, bundleId mismatch: " + bundleId);
            return false;
        }

        if (!receiptItem.TryGetValue("in_app", out jToken) || jToken.Type != JTokenType.Array)
        {
            // Success with an empty list, which then clears every previously valid transaction id.
            return true;
        }

        JArray transactionItems = (JArray)jToken;
        foreach (JToken element in transactionItems)
        {
            if (element.Type != JTokenType.Object)
            {
                continue;
            }

            JObject transactionItem = (JObject)element;
            if (!transactionItem.TryGetValue("transaction_id", out jToken) || jToken.Type != JTokenType.String)
            {
                continue;
            }

            string s = jToken.ToString();
            transactionIds.Add(s);
        }

        return true;
    }

    /// <summary>
    /// Same mapping as above; for example, byte 75 gives 75 % 62 = 13, which is 'n'.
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

    /// <summary>
    /// App-store builds log to the Unity console, and all other builds log through IOSLogger.
    /// </summary>
    private void Log(string message)
    {
        if (Game.IsAppStore)
        {
            UnityEngine.Debug.Log(message);
        }
        else
        {
            IOSLogger.Log(message);
        }
    }

    #endregion

}
