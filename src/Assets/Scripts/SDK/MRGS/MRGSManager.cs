/*
 * Singleton wrapper around the MRGS SDK. Init only subscribes to the config loader. The first
 * Loaded event hooks the game's resume, pause and quit events and initializes the service with
 * development or production identifiers. It then registers the current sync user if the SDK's user
 * list lacks it, and authorizes that user. Lifecycle events forward to the service's start and
 * stop calls unless the game is flagged modified. SendPaymentInfo turns purchase details into JSON
 * shaped like iOS StoreKit product and transaction objects and passes both strings to the SDK's
 * bank.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using MRGS;

public class MRGSManager
{

    private class ServerDataDelegate : MRGS.IMRGSServerDataDelegate
    {
        /// <summary>
        /// Server data is received but ignored.
        /// </summary>
        public void loadServerDataDidFinished(string jsonString)
        {
        }
    }

    /// <summary>
    /// Serialized by Newtonsoft.Json, so these public field names become the JSON keys.
    /// </summary>
    [Serializable]
    private class IOSSKProduct
    {
        public string localizedDescription;
        public double price;
        public string localizedTitle;
        public string priceLocale;
        public string productIdentifier;
    }

    [Serializable]
    private class IOSSKTransactionPayment
    {
        public string productIdentifier;
        public string requestData;
        public int quantity;
        public string applicationUsername;
    }

    [Serializable]
    private class IOSSKTransaction
    {
        public IOSSKTransactionPayment payment;
        public string transactionIdentifier;
        /// <summary>
        /// Seconds since the Unix epoch, with a fraction.
        /// </summary>
        public double transactionDate;
        public string transactionReceipt;
    }

    private static MRGSManager instance = new MRGSManager();
    /// <summary>
    /// Guards OnConfigLoaded, so repeated Loaded events neither subscribe the lifecycle handlers
    /// twice nor rerun initialization.
    /// </summary>
    private bool isConfigLoaded = false;

    private MRGSManager.ServerDataDelegate serverDataDelegate = new MRGSManager.ServerDataDelegate();

    public static MRGSManager Instance
    {
        get
        {
            return instance;
        }
    }

    public void Init()
    {
        ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;
    }

    private void OnConfigLoaded()
    {
        if (this.isConfigLoaded)
            return;
        this.isConfigLoaded = true;

        Game.Instance.ApplicationResumed += OnApplicationResumed;
        Game.Instance.ApplicationPaused += OnApplicationPaused;
        Game.Instance.ApplicationQuitting += OnApplicationQuitting;

        UnityEngine.Debug.Log("MRGSManager Game.Instance events");

        // Development builds use their own identifiers.
        if (Game.IsDevelopment)
        {
            MRGS.MRGService.getInstance().init(serverDataDelegate, "MRGS_DEV_APP_ID", "MRGS_DEV_SECRET");
        }
        else
        {
            MRGS.MRGService.getInstance().init(serverDataDelegate, "MRGS_APP_ID", "MRGS_SECRET");
        }

        UnityEngine.Debug.Log("MRGSManager MRGService init");

        string userId = SyncManager.Instance.UserId;
        List<MRGS.MRGSUsers.MRGSUser> users = MRGS.MRGSUsers.getInstance().getAllUsers();
        bool isUserRegistered = false;

        // The loop does not stop at the first match; any matching entry marks the user as
        // registered, and registration happens only when none matches.
        foreach (MRGSUsers.MRGSUser user in users)
        {
            if (user.UserId.Equals(userId))
            {
                isUserRegistered = true;
            }
        }

        if (!isUserRegistered)
        {
            MRGS.MRGSUsers.getInstance().registerUserWithId(userId);
            UnityEngine.Debug.Log("MRGSManager register user: " + userId);
        }

        // Authorization runs for new and existing users alike, and a failure is only logged.
        bool isUserAuthorized = MRGSUsers.getInstance().authorizeUserWithId(userId);
        if (!isUserAuthorized)
        {
            UnityEngine.Debug.LogWarning("MRGS failed authorize user with id: " + userId);
        }
    }

    private void OnApplicationResumed()
    {
        if (!Game.IsModified)
            MRGService.getInstance().onStart();
    }

    private void OnApplicationPaused()
    {
        if (!Game.IsModified)
            MRGService.getInstance().onStop();
    }

    private void OnApplicationQuitting()
    {
        if (!Game.IsModified)
            MRGService.getInstance().onStop();
    }

    /// <summary>
    /// Quantity is fixed at 1 and applicationUsername is empty. The receipt fills both requestData
    /// and transactionReceipt, and the ISO currency code goes into priceLocale. The transaction
    /// date is the time of this call, not the store's purchase time.
    /// </summary>
    public void SendPaymentInfo(string productID, string transactionID, string receipt, string localizedTitle, string localizedDescription,
        double localizedPrice, string isoCurrencyCode)
    {
        IOSSKProduct skProduct = new IOSSKProduct();
        skProduct.localizedDescription = localizedDescription;
        skProduct.price = localizedPrice;
        skProduct.localizedTitle = localizedTitle;
        skProduct.priceLocale = isoCurrencyCode;
        skProduct.productIdentifier = productID;

        IOSSKTransaction skPaymentTransaction = new IOSSKTransaction();
        IOSSKTransactionPayment skPayment = new IOSSKTransactionPayment();
        skPayment.productIdentifier = productID;
        skPayment.requestData = receipt;
        skPayment.quantity = 1;
        skPayment.applicationUsername = string.Empty;
        skPaymentTransaction.payment = skPayment;
        skPaymentTransaction.transactionIdentifier = transactionID;
        // Example: a current time 90.5 seconds after the epoch yields 90.5.
        double timestamp = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        skPaymentTransaction.transactionDate = timestamp;
        skPaymentTransaction.transactionReceipt = receipt;

        string jsonSKProduct = JsonConvert.SerializeObject(skProduct);
        string jsonSKPaymentTransaction = JsonConvert.SerializeObject(skPaymentTransaction);

        SendPaymentInfo(jsonSKProduct, jsonSKPaymentTransaction);
    }

    /// <summary>
    /// Overload for callers that already hold the two JSON strings; the other overload also ends
    /// here.
    /// </summary>
    public void SendPaymentInfo(string jsonSKProduct, string jsonSKPaymentTransaction)
    {
        MRGS.MRGSBank.getInstance().sendPaymentInfo(jsonSKProduct, jsonSKPaymentTransaction);
    }
}
