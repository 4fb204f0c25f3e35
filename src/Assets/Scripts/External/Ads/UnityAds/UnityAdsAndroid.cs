/*
 * Forwards each call to static methods of the Java plugin class, opening and disposing a fresh
 * class handle per call. Initialize must run first: it creates the proxy listener, and every
 * listener callback but the error one reaches the base events only through invokeOnMainThread. The
 * pending reward lives in PlayerPrefs between OnStart, which writes it, and OnFinish or
 * GetPendingRewardPlacementId, which delete it.
 */
using System;
using UnityEngine;

namespace UnityAds
{
    // The Unity Ads SDK's Android plugin (com.unity3d.ads.UnityAds). Its listener is called on Android's UI thread, so the
    // events are raised through invokeOnMainThread. A placement whose ad started and never finished (the app was killed
    // while it played) is kept as the pending reward.
    class UnityAdsAndroid : IUnityAds
    {
        const string PluginClass = "com.unity3d.ads.UnityAds";
        const string PendingRewardKey = "UnityAds.PendingRewardPlacementId";

        readonly Action<Action> invokeOnMainThread;
        /// <summary>
        /// Held in a field so the proxy passed to the plugin stays referenced for the whole
        /// session.
        /// </summary>
        Listener listener;

        public UnityAdsAndroid(Action<Action> invokeOnMainThread)
        {
            this.invokeOnMainThread = invokeOnMainThread;
        }

        public override bool IsSupported
        {
            get
            {
                using (var plugin = new AndroidJavaClass(PluginClass))
                {
                    return plugin.CallStatic<bool>("isSupported");
                }
            }
        }

        public override void Initialize(string gameId, bool testMode)
        {
            listener = new Listener(this);
            using (var plugin = new AndroidJavaClass(PluginClass))
            {
                plugin.CallStatic("initialize", CurrentActivity(), gameId, listener, testMode);
            }
        }

        public override bool IsReady(string placementId)
        {
            using (var plugin = new AndroidJavaClass(PluginClass))
            {
                return plugin.CallStatic<bool>("isReady", placementId);
            }
        }

        public override void ShowAd(string placementId)
        {
            using (var plugin = new AndroidJavaClass(PluginClass))
            {
                plugin.CallStatic("show", CurrentActivity(), placementId);
            }
        }

        /// <summary>
        /// Read once: the stored id is returned and the key deleted, so a second call gives null;
        /// with no stored id the null default comes back.
        /// </summary>
        public override string GetPendingRewardPlacementId()
        {
            string placementId = PlayerPrefs.GetString(PendingRewardKey, null);
            PlayerPrefs.DeleteKey(PendingRewardKey);
            return placementId;
        }

        static AndroidJavaObject CurrentActivity()
        {
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                return unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            }
        }

        void OnStart(string placementId)
        {
            // Saved at once so the id survives if the process dies before the ad finishes; it is
            // then returned later by GetPendingRewardPlacementId.
            PlayerPrefs.SetString(PendingRewardKey, placementId);
            PlayerPrefs.Save();
            RaiseAdStarted(placementId);
        }

        void OnFinish(string placementId, string finishState)
        {
            PlayerPrefs.DeleteKey(PendingRewardKey);
            // Only the COMPLETED state counts as shown; any other state name gives false.
            RaiseAdFinished(placementId, finishState == "COMPLETED");
        }

        class Listener : AndroidJavaProxy
        {
            readonly UnityAdsAndroid owner;

            public Listener(UnityAdsAndroid owner) : base("com.unity3d.ads.IUnityAdsExtendedListener")
            {
                this.owner = owner;
            }

            void onUnityAdsReady(string placementId)
            {
                owner.invokeOnMainThread(() => owner.RaiseAdReady(placementId));
            }

            void onUnityAdsStart(string placementId)
            {
                owner.invokeOnMainThread(() => owner.OnStart(placementId));
            }

            void onUnityAdsFinish(string placementId, AndroidJavaObject result)
            {
                // The enum name is read here, on the listener's thread, so the queued action
                // captures only a string and not the Java object.
                string finishState = result.Call<string>("name");
                owner.invokeOnMainThread(() => owner.OnFinish(placementId, finishState));
            }

            void onUnityAdsClick(string placementId)
            {
                owner.invokeOnMainThread(() => owner.RaiseAdClicked(placementId));
            }

            void onUnityAdsPlacementStateChanged(string placementId, AndroidJavaObject oldState, AndroidJavaObject newState)
            {
                // Only the new state matters: a READY name gives true, any other state false;
                // oldState is not read.
                bool isReady = newState.Call<string>("name") == "READY";
                owner.invokeOnMainThread(() => owner.RaiseAdChangedState(placementId, isReady));
            }

            void onUnityAdsError(AndroidJavaObject error, string message)
            {
                // Errors are only logged and raise no event, so this callback sends nothing to
                // subscribers.
                Debug.LogWarning("UnityAds error " + error.Call<string>("name") + ": " + message);
            }
        }
    }
}
