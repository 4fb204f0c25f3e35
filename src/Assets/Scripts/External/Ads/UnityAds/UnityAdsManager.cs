/*
 * Adapts the Unity Ads plugin interface to AdManager's zone-based adapter contract. Init uses the
 * Android implementation outside the editor and a simulated one in it, subscribes to its callbacks
 * and initializes it. Placement names arrive as strings, are parsed into PlacementId and mapped to
 * AdManager.Zone. Readiness is cached in readyPlacements and forwarded only on change. ShowAd
 * records the zone, and the following start, reward and finish events report that zone, not the
 * callback's placement string.
 */
using System;
using System.Collections.Generic;
using Plugins;
using System.Linq;
using UnityAds;

public class UnityAdsManager : IAdAdapter
{
    /// <summary>
    /// Names travel to and from the plugin as strings and must match exactly. Numbering starts at
    /// Zone.CoinsQuest, so indexes and count match AdManager.Zone.
    /// </summary>
    public enum PlacementId
    {
        coinsQuest = AdManager.Zone.CoinsQuest,
        spinsQuest,
        doubleVictoryCoins,
        fuel,
        restartMission,
        skipTimeBoxCoins,
        victoryBreak,

        count
    }

    UnityAds.IUnityAds unityAds;

    AdManager.Zone showingZone;
    bool isPlayingAd;
    bool didReportReward;
    /// <summary>
    /// Holds only the value last set through IsFakeAdZonesOn.
    /// </summary>
    bool isFakeAdZonesOn;

    // zones

    List<bool> readyPlacements = new List<bool>( Enumerable.Repeat( false, (int)PlacementId.count ) );

    public bool IsFakeAdZonesOn
    {
        get
        {
            if (unityAds is UnityAdsFake)
                return isFakeAdZonesOn;
            else
                return false; //is real unity ads
        }
        set
        {
            if (unityAds is UnityAdsFake)
            {
                isFakeAdZonesOn = value;
                (unityAds as UnityAdsFake).ToggleAdsAvailable(value);
            }
        }
    }

    public static bool IsSupported
    {
        get
        {
            // The editor uses the simulated service, so ads count as supported there; elsewhere a
            // throwaway Android wrapper with no dispatcher is asked.
            if ( UnityEngine.Application.isEditor )
            {
                return true;
            }

            return new UnityAds.UnityAdsAndroid( null ).IsSupported;
        }
    }

    // events

    public event Action<IAdAdapter, bool, AdManager.Zone> AdAvailabilityChanged = delegate {};
	public event Action<AdManager.Zone> AdStarted = delegate {};
	public event Action<AdManager.Zone> RewardEarned = delegate {};
	public event Action<AdManager.Zone> AdFinished = delegate {};

    // public
    // -----------------------------------------------------------

    public void Init()
    {
        UnityEngine.Debug.Log("UnityAdsManager.Init");

        // Zone and placement indexes are used interchangeably, so a size mismatch stops
        // initialization here.
        bool isValid = (int) AdManager.Zone.Count == (int) PlacementId.count;
        if (!isValid) {
            throw new Exception("AdManager.Zone.Count != PlacementId.count");
        }

        // Callbacks are hooked only when the service is first created, so a repeated Init
        // re-initializes without duplicate subscriptions.
        if ( unityAds == null )
        {
            if ( ! UnityEngine.Application.isEditor )
            {
                // Plugin callbacks are dispatched through the main-thread queue.
                unityAds = new UnityAds.UnityAdsAndroid( MainThreadQueue.Instance.BeginInvokeOnMainThread );
            }

            if ( unityAds == null )
            {
                unityAds = new UnityAds.UnityAdsFake();
            }

            unityAds.AdStarted += OnAdStarted;
            unityAds.AdFinished += OnAdFinished;
            unityAds.AdClicked += OnAdClicked;
            unityAds.AdChangedState += OnAdChangedState;
        }
        
        string gameId = GetGameId();
        // A locally saved debug setting is passed as the plugin's test-mode flag.
        bool isDebugVideoZoneOn = Settings.Instance.LocalSave.IsDebugVideoZoneOn;
        unityAds.Initialize( gameId, isDebugVideoZoneOn);
    }

    string GetGameId()
    {
        switch (UnityEngine.Application.platform)
        {
            case UnityEngine.RuntimePlatform.IPhonePlayer:
                return "UNITY_ADS_IOS_GAME_ID";
            case UnityEngine.RuntimePlatform.Android:
                return "UNITY_ADS_ANDROID_GAME_ID";
        }

        // Platforms other than iOS and Android get the id "0".
        return "0";
    }

	public void OnConfigLoaded()
	{
	}

    void OnAdChangedState( string placementId, bool isReady )
    {
        PlacementId placement;
        if ( TryParsePlacementId( placementId, out placement ) )
        {
            // Repeated reports of the same state are dropped, and unknown names are only logged.
            if ( readyPlacements[ (int) placement ] != isReady )
            {
                UnityEngine.Debug.LogFormat("UnityAdsManager OnAdChangedState {0} is ready: {1}", placementId, isReady);

                readyPlacements[ (int) placement ] = isReady;

                AdManager.Zone zone = ConvertToZone( placement );
                RaiseAdAvailabilityChanged( isReady, zone );
            }
        }
        else
        {
            IOSLogger.Log("UnityAdsManager, unknown placementId: " + placementId);
        }
    }

    void OnAdStarted( string placementId )
    {
        if ( isPlayingAd )
        {
            // unity sends twice “unityAdsDidStart:zoneId:” callbacks for Rewarded video
            // ignoring second
            return;
        }

        isPlayingAd = true;
        // Reward tracking resets once per ad here, because the duplicate start callback returns
        // above.
        didReportReward = false;

        AdStarted( showingZone );
    }

    void OnAdFinished( string placementId, bool shown )
    {
        IOSLogger.Log("UnityAdsManager, OnAdFinished placementId=" + placementId + " shown=" + shown);

        // A shown finish and an ad click both call RaiseRewardEarned, which forwards only the
        // first of them for the current ad.
        if ( shown )
        {
            RaiseRewardEarned();
        }

        isPlayingAd = false;

        AdFinished( showingZone );
    }

    void OnAdClicked( string placementId )
    {
        RaiseRewardEarned();
    }

    void RaiseRewardEarned()
    {
        if ( ! didReportReward )
        {
            didReportReward = true;

            RewardEarned( showingZone );
        }
    }

    public void ShowAd( AdManager.Zone zone )
    {
        // Stored before the plugin call, so every callback for this ad reports this zone.
        showingZone = zone;

        PlacementId placementId = ConvertToPlacementId( zone );
        unityAds.ShowAd( placementId.ToString() );
    }

    /// <summary>
    /// Returns Zone.None when the plugin reports no placement or a name that fails to parse.
    /// </summary>
    public AdManager.Zone GetPendingRewardZone()
    {
        string placementId = unityAds.GetPendingRewardPlacementId();

        if ( string.IsNullOrEmpty( placementId ) )
        {
            return AdManager.Zone.None;
        }

        PlacementId placement;
        if ( ! TryParsePlacementId( placementId, out placement ) )
        {
            UnityEngine.Debug.LogWarningFormat("Failed to parse pending reward placement: {0}", placementId);
            return AdManager.Zone.None;
        }

        AdManager.Zone zone = ConvertToZone( placement );

        return zone;
    }

    // private

    void RaiseAdAvailabilityChanged( bool isAvailable, AdManager.Zone zone )
    {
        UnityEngine.Debug.LogFormat("UnityAds zone {0} is{1} available", zone, isAvailable ? string.Empty : " NOT");

        AdAvailabilityChanged( this, isAvailable, zone );
    }

    bool TryParsePlacementId( string s, out PlacementId placementId )
    {
        try
        {
            // Enum.Parse throws on a name that matches no member; that case returns false with
            // count in the out value.
            placementId = (PlacementId) Enum.Parse( typeof(PlacementId), s );
        }
        catch ( Exception )
        {
            placementId = PlacementId.count;
            return false;
        }

        return true;
    }

    AdManager.Zone ConvertToZone( PlacementId placementId )
    {
        switch ( placementId )
        {
            case PlacementId.coinsQuest: return AdManager.Zone.CoinsQuest;
            case PlacementId.spinsQuest: return AdManager.Zone.SpinsQuest;
            case PlacementId.doubleVictoryCoins: return AdManager.Zone.Victory;
            case PlacementId.fuel: return AdManager.Zone.StaminaQuest;
            case PlacementId.restartMission: return AdManager.Zone.RestartMission;
            case PlacementId.skipTimeBoxCoins: return AdManager.Zone.SkipTimeBoxCoins;
            case PlacementId.victoryBreak: return AdManager.Zone.VictoryBreak;

            default:
                throw new ArgumentException("ConvertToZone placementId: " + placementId);
        }
    }

    /// <summary>
    /// Walks placements in index order to find the one ConvertToZone maps to zone;
    /// Zone.StaminaQuest matches at index 3, fuel. None and Count match nothing and throw.
    /// </summary>
    PlacementId ConvertToPlacementId( AdManager.Zone zone )
    {
        //reverse query
        for (int i = 0; i < (int)PlacementId.count; i++)
        {
            if (ConvertToZone((PlacementId)i) == zone)
                return (PlacementId)i;
        }
        
        throw new ArgumentException( "ConvertToPlacementId zone: " + zone );
    }

    /// <summary>
    /// Queries the plugin directly rather than the cached readyPlacements.
    /// </summary>
    public bool IsReady( AdManager.Zone zone )
    {
        string placementId = ConvertToPlacementId( zone ).ToString();
        return unityAds.IsReady( placementId );
    }
}
