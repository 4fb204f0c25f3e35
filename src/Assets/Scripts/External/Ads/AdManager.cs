/*
 * Routes rewarded video ads from a single ad adapter to game code. Init must run first, because it
 * is what subscribes OnConfigLoaded to the config loader. On load, OnConfigLoaded picks an adapter
 * by configured weight, creates it, hooks its events and initializes it. The adapter then reports
 * per-zone readiness, start, reward and finish, which this class re-raises as its own events.
 * Along the way it tracks ready zones, passes on one reward per ad and pauses audio while an ad
 * plays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugins;

public class AdManager
{
    /// <summary>
    /// Created eagerly, but Init replaces it with the object Init is called on.
    /// </summary>
    static AdManager instance = new AdManager();
	public static AdManager Instance { get { return instance; } }

	enum AdapterType
	{
		None = 0,
		UnityAds,
	}

	// Zones must match adapter's infos

	public enum Zone
	{
		None = -1,

		/// <summary>
		/// Values 0 through 6 must line up with UnityAdsManager.PlacementId, whose Init throws when
		/// Zone.Count (7) differs from its count.
		/// </summary>
		CoinsQuest = 0,
		SpinsQuest,
		Victory,
		StaminaQuest,
		RestartMission,
		SkipTimeBoxCoins,
		VictoryBreak,

		Count
	}

	/// <summary>
	/// Until this is set, RaiseAdAvailabilityChanged drops availability events.
	/// </summary>
	bool isConfigLoaded;
    AdapterType activeAdapterType;
    IAdAdapter activeAdapter;
    AdAdapterInfo activeAdapterInfo;
    bool didSuspendAudio;

    public UnityAdsManager UnityAdsManager
    {
        get;
        private set;
    }

    /// <summary>
    /// Reset at each ad start; it blocks a second reward for the same ad and is sent to analytics
    /// at finish.
    /// </summary>
    bool didEarnReward;

    class AdAdapterInfo
    {
        public List<Zone> ReadyZones
        {
            get;
            private set;
        }

        public int Weight
        {
            get;
            set;
        }

        public AdAdapterInfo()
        {
            ReadyZones = new List<Zone>();
        }

        public bool CanShowAd(Zone zone)
        {
            return ReadyZones.Contains(zone);
        }
    }

    // events

    public delegate void AdAvailabilityChangedDelegate(bool isAvailable, Zone zone);

	/// <summary>
	/// Empty delegates keep these events non-null, so they are invoked without a subscriber check.
	/// </summary>
	public event Action<Zone> AdStarted = delegate {};
	public event Action<Zone> RewardEarned = delegate {};
	public event Action<Zone> PendingRewardEarned = delegate {};
	public event Action<Zone> AdFinished = delegate {};
	public event AdAvailabilityChangedDelegate AdAvailabilityChanged = delegate { };

    // public
    // -------------------------------------------------------------------------

    public void Init()
    {
        instance = this;

        ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;

        AdBreakManager.Instance.Init();
    }

    IAdAdapter CreateAdapter(AdapterType type)
    {
        switch ( type )
        {
            case AdapterType.UnityAds:
                return UnityAdsManager = new UnityAdsManager();
        }
        throw new Exception("CreateAdapter " + type);
    }

	public void OnConfigLoaded()
	{
        // Keyed by adapter type, so index i gives a matching key and weight; unsupported adapters
        // and zero weights are left out.
        var weights = new SortedList<AdapterType, int>();

        int weightUnityAds = WebConfigParams.Instance.AdWeightUnityAds;
        if ( UnityAdsManager.IsSupported && weightUnityAds != 0 )
        {
            weights[ AdapterType.UnityAds ] = weightUnityAds;
        }

        // With no entry or a zero weight sum, activeAdapter stays null, so IsAdAvailable is false
        // for every zone.
        if ( weights.Count == 0 || weights.Values.Sum() == 0 )
        {
            activeAdapterType = AdapterType.None;
            UnityEngine.Debug.Log("AdManager.OnConfigLoaded, weight sum is 0");
        }
        else if ( weights.Count == 1 )
        {
            activeAdapterType = weights.Keys[ 0 ];
            UnityEngine.Debug.Log("AdManager.OnConfigLoaded, single adapterType: " + activeAdapterType);
        }
        else
        {
            // With two or more weighted adapters, DropManager picks one by index from the sorted
            // keys and weights.
            activeAdapterType = DropManager.GenerateDrop<AdapterType>( weights.Count, i => weights.Keys[ i ], i => weights.Values[ i ] );
            UnityEngine.Debug.Log("AdManager.OnConfigLoaded, chosen adapterType: " + activeAdapterType);
        }
		
		if(activeAdapterType == AdapterType.None)
			return;
		
		activeAdapter = CreateAdapter(activeAdapterType);

        activeAdapterInfo = new AdAdapterInfo();

		// Handlers are attached before Init, so readiness the adapter reports during its own
		// initialization lands in ReadyZones.
		activeAdapter.AdStarted += OnAdStarted;
		activeAdapter.RewardEarned += OnRewardEarned;
		activeAdapter.AdFinished += OnAdFinished;
        activeAdapter.AdAvailabilityChanged += OnAdAvailabilityChanged;

        activeAdapter.Init();
        activeAdapter.OnConfigLoaded();

        // Availability reported before this point is stored but not raised, so the loop below
        // announces each already-ready zone once.
        isConfigLoaded = true;

        for ( Zone zone = 0; zone < Zone.Count; ++zone )
        {
            if ( IsAdAvailable( zone ) )
            {
                RaiseAdAvailabilityChanged( true, zone );
            }
        }

        // check pending reward

        Zone nonRewardedZone = activeAdapter.GetPendingRewardZone();
        // A reward the adapter still holds from an earlier ad is surfaced through
        // PendingRewardEarned, not RewardEarned.
        if ( nonRewardedZone != Zone.None )
        {
            UnityEngine.Debug.Log("AdManager.OnConfigLoaded, detected pending reward zone: " + nonRewardedZone);
            PendingRewardEarned( nonRewardedZone );
        }
    }

	void OnAdStarted( Zone zone )
	{
		SuspendAudio();

        didEarnReward = false;

		AdStarted( zone );
	}

	/// <summary>
	/// Only the first reward per ad is forwarded; two reward callbacks for one ad raise
	/// RewardEarned once.
	/// </summary>
	void OnRewardEarned( Zone zone )
    {
        if ( ! didEarnReward )
        {
            didEarnReward = true;
            RewardEarned( zone );
        }
	}

	void OnAdFinished( Zone zone )
	{
		AdFinished( zone );
		
		ResumeAudio();

        // Outside the editor only; the streak count is read for CoinsQuest and is 0 for other
        // zones.
        if ( ! UnityEngine.Application.isEditor )
        {
            string adNetwork = "Unity";
            int rewardsClaimedInARow = 0;
            if ( zone == Zone.CoinsQuest )
            {
                rewardsClaimedInARow = SpecialQuestManager.Instance.CoinsVideo.RewardsClaimedInARow;
            }

            Analytics.Instance.LogEventVideoWatched( adNetwork, zone.ToString(), didEarnReward, rewardsClaimedInARow );
        }
	}

    void OnAdAvailabilityChanged( IAdAdapter adapter, bool isAvailable, Zone zone )
    {
        // gather all ready pools from adapters, raise event if sum state changed

        bool prev = IsAdAvailable( zone );
        bool changed = false;
        List<Zone> readyZones = activeAdapterInfo.ReadyZones;

        if ( isAvailable )
        {
            if ( ! readyZones.Contains( zone ) )
            {
                readyZones.Add( zone );
                changed = true;
            }
        }
        else
        {
            if ( readyZones.Remove( zone ) )
            {
                changed = true;
            }
        }

        if ( ! changed )
        {
            return;
        }

        bool curr = IsAdAvailable( zone );

        if ( prev != curr )
        {
            RaiseAdAvailabilityChanged( curr, zone );
        }
    }

    public bool IsAdAvailable( Zone zone )
    {
        // False when no adapter was chosen, which also avoids reading activeAdapterInfo while it
        // is null.
        return activeAdapter != null && activeAdapterInfo.CanShowAd( zone );
    }

	/// <summary>
	/// A true result means the request was handed to the adapter, not that the ad played.
	/// </summary>
	public bool ShowAd( Zone zone )
	{
		bool isReady = IsAdAvailable( zone );

		if ( !isReady )
		{
			UnityEngine.Debug.LogWarning("AdManager.ShowAd, ad is not ready");

			return false;
		}

		activeAdapter.ShowAd( zone );
		
		return true;
	}

    // private
    // -------------------------------------------------------------------------

	void RaiseAdAvailabilityChanged( bool isAvailable, Zone zone )
	{
		if ( !isConfigLoaded )
			return;

        UnityEngine.Debug.LogFormat("AdManager.AdAvailabilityChanged zone {0}: {1}", zone, isAvailable);

        AdAvailabilityChanged( isAvailable, zone );	
    }

	void SuspendAudio()
	{
		// The flag pairs suspend with resume, so the sound suspend counter rises at most once per
		// ad and falls only after a matching rise.
		if ( !didSuspendAudio )
		{
			AudioPlayer.Instance.PauseMusic();
			SoundManager.Instance.IncreaseSuspendSoundsCounter();
			didSuspendAudio = true;
		}
	}

    void ResumeAudio()
    {
        if ( didSuspendAudio )
        {
            AudioPlayer.Instance.ResumeMusic();
            SoundManager.Instance.DecreaseSuspendSoundsCounter();
            didSuspendAudio = false;
        }
    }
}
