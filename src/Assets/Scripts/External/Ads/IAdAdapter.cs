using System;

// An ad network as AdManager uses it: its ads by AdManager's zones.
public interface IAdAdapter
{
    event Action<IAdAdapter, bool, AdManager.Zone> AdAvailabilityChanged;
    event Action<AdManager.Zone> AdStarted;
    event Action<AdManager.Zone> RewardEarned;
    event Action<AdManager.Zone> AdFinished;

    void Init();

    void OnConfigLoaded();

    void ShowAd( AdManager.Zone zone );

    AdManager.Zone GetPendingRewardZone();
}
