// Simulate behaviour of unityAds interface

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityAds
{
    /// <summary>
    /// Created by UnityAdsManager in the editor. Every placement starts ready, playback is timed by
    /// a coroutine and always ends as shown, and readiness switches for all placements at once.
    /// </summary>
    class UnityAdsFake : IUnityAds
    {
        enum ZoneAvailableReportTime
        {
            BeforeAdFinish,
            AfterAdFinish
        }

        bool isPlayingAd = false;
        /// <summary>
        /// Names of placements currently ready; list membership turns repeated availability reports
        /// into no-ops.
        /// </summary>
        List<string> zonesWithAvailableAds = new List<string>();
        /// <summary>
        /// Set by ToggleAdsAvailable(false); it blocks the automatic re-enable after an ad.
        /// </summary>
        bool isZoneForcedOff = false;

        /// <summary>
        /// Nothing here changes it, so placements come back only after the finish event and a
        /// further wait.
        /// </summary>
        ZoneAvailableReportTime zoneAvailableReportTime = ZoneAvailableReportTime.AfterAdFinish;

        public override bool IsSupported
        {
            get
            {
                return true;
            }
        }

        public override void Initialize(string gameId, bool testMode)
        {
            for (int i = 0; i < (int)UnityAdsManager.PlacementId.count; ++i)
            {
                string zoneId = ((UnityAdsManager.PlacementId)i).ToString();
                MakeZoneAvailable(true, zoneId);
            }
        }

        public override bool IsReady(string placementId)
        {
            return zonesWithAvailableAds.Contains(placementId);
        }

        public override void ShowAd(string placementId)
        {
            // A request made while an ad plays is ignored and raises no event.
            if (isPlayingAd)
                return;

            isPlayingAd = true;
            // Game.Instance must exist to host the coroutine.
            Game.Instance.StartCoroutine(CoPlayVideoAd(placementId));
        }

        public override string GetPendingRewardPlacementId()
        {
            return null;
        }

        IEnumerator CoPlayVideoAd(string placementId)
        {
            if (!IsReady(placementId))
            {
                isPlayingAd = false;
                yield break;
            }

            base.RaiseAdStarted(placementId);
            // Each placement gets a changed-state false while the ad plays.
            MakeAllZonesAvailable(false);

            // simulate ad playing

            yield return new WaitForSeconds(0.5f);
            // With BeforeAdFinish, placements are ready again at 0.5 s and the finish comes at 2
            // s; otherwise the finish comes at 1 s with placements still off.
            if (zoneAvailableReportTime == ZoneAvailableReportTime.BeforeAdFinish)
            {
                MakeAllZonesAvailable(true);
                yield return new WaitForSeconds(1.5f);
            }
            else
            {
                yield return new WaitForSeconds(0.5f);
            }

            // Always reported as shown, which UnityAdsManager turns into a reward.
            base.RaiseAdFinished(placementId, true);
            isPlayingAd = false;

            bool needMakeZoneAvailableAfterDelay = false;

            if (zoneAvailableReportTime == ZoneAvailableReportTime.AfterAdFinish &&
                !isZoneForcedOff)
            {
                needMakeZoneAvailableAfterDelay = true;
            }

            if (needMakeZoneAvailableAfterDelay)
            {
                Debug.Log("simulating 3 seconds delay before enabling zone");

                yield return new WaitForSeconds(10f);
                // Checked again after the wait, since the toggle may have switched ads off in the
                // meantime.
                if (!isZoneForcedOff)
                    MakeAllZonesAvailable(true);
            }
        }

        void MakeZoneAvailable(bool isAvailable, string zoneId)
        {
            if (isAvailable)
            {
                if (!zonesWithAvailableAds.Contains(zoneId))
                {
                    zonesWithAvailableAds.Add(zoneId);
                    base.RaiseAdChangedState(zoneId, true);
                    base.RaiseAdReady(zoneId);
                }
            }
            else
            {
                if (zonesWithAvailableAds.Contains(zoneId))
                {
                    // The event is raised while the name is still listed, so IsReady returns true
                    // inside its handlers.
                    base.RaiseAdChangedState(zoneId, false);
                    zonesWithAvailableAds.Remove(zoneId);
                }
            }
        }

        bool IsAdAvailableInZone(string zoneId)
        {
            return zonesWithAvailableAds.Contains(zoneId);
        }

        // cheat to test unityads disable & enable the fake serivce

        public void ToggleAdsAvailable(bool isAdAvailable)
        {
            isZoneForcedOff = !isAdAvailable;
            MakeAllZonesAvailable(isAdAvailable);
        }

        void MakeAllZonesAvailable(bool isAvailable)
        {
            for (int i = 0; i < (int)UnityAdsManager.PlacementId.count; ++i)
            {
                string zoneId = ((UnityAdsManager.PlacementId)i).ToString();
                MakeZoneAvailable(isAvailable, zoneId);
            }
        }
    }
}
