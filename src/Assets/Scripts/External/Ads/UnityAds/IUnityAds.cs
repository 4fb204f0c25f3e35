/*
 * Declares the ad SDK that callers drive by placement id and owns its five events. Since a C#
 * event can be invoked only inside its declaring class, subclasses report SDK callbacks through
 * the protected Raise methods, which fire the events on whatever thread calls them.
 */
using System;

namespace UnityAds
{
    // The Unity Ads SDK by placement ids: the device's plugin or the editor's fake.
    abstract class IUnityAds
    {
        /// <summary>
        /// Each event starts with an empty delegate, so every Raise method can invoke it with no
        /// subscribers and no null check.
        /// </summary>
        public event Action<string> AdReady = delegate {};
        public event Action<string> AdStarted = delegate {};
        public event Action<string, bool> AdFinished = delegate {};
        public event Action<string> AdClicked = delegate {};
        public event Action<string, bool> AdChangedState = delegate {};

        public abstract bool IsSupported { get; }

        public abstract void Initialize(string gameId, bool testMode);

        public abstract bool IsReady(string placementId);

        public abstract void ShowAd(string placementId);

        public abstract string GetPendingRewardPlacementId();

        protected void RaiseAdReady(string placementId)
        {
            AdReady(placementId);
        }

        protected void RaiseAdStarted(string placementId)
        {
            AdStarted(placementId);
        }

        protected void RaiseAdFinished(string placementId, bool shown)
        {
            AdFinished(placementId, shown);
        }

        protected void RaiseAdClicked(string placementId)
        {
            AdClicked(placementId);
        }

        protected void RaiseAdChangedState(string placementId, bool isReady)
        {
            AdChangedState(placementId, isReady);
        }
    }
}
