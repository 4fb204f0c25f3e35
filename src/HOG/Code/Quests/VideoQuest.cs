/*
 * Base for quests that reward watching a video in one ad zone. The constructor subscribes to save
 * and ad events, so Dispose must run to detach them. PlayVideo marks the quest as watching and
 * shows the ad. A reward for the zone, taken while watching or as a pending reward at any time,
 * makes the quest wait for a claim and calls the subclass hook. The finish event clears watching,
 * and ClaimReward gives Reward. The quest button is active while forced on, while a claim is
 * waiting, or while a video is available.
 */
using System;
using SaveGame;
using UnityEngine;

public abstract class VideoQuest : SpecialQuest, IDisposable
{
    private bool isVideoAvailable;

    private bool isQuestButtonActive;
    private bool isQuestButtonStateForcedActive;

    /// <summary>
    /// Prefix for every save key of this quest, so different quests keep separate keys.
    /// </summary>
    private string videoQuestPrefix = string.Empty;

    public event Action<VideoQuest, bool> QuestButtonStateChanged = (a, b) => { };
    public event Action Claimed = () => { };
    public event Action<bool> VideoAvailabilityChanged = a => { };
    public event Action VideoFinished = () => { };

    public VideoQuest(string questPrefix)
    {
        videoQuestPrefix = questPrefix;

        SaveGameService.Instance.LoadedMultiple += OnSaveGameLoaded;
        AdManager.Instance.RewardEarned += OnRewardEarned;
        AdManager.Instance.PendingRewardEarned += OnPendingRewardEarned;
        AdManager.Instance.AdFinished += OnVideoFinished;
        AdManager.Instance.AdAvailabilityChanged += OnAdAvailabilityChanged;
    }

    protected string VideoQuestPrefix
    {
        get { return videoQuestPrefix; }
    }

    /// <summary>
    /// Set when a reward is earned and cleared by ClaimReward; saved under the prefix.
    /// </summary>
    public bool IsWaitingForClaim { get; private set; }

    public abstract QuestReward Reward { get; }

    protected DateTime LastRewardTime { get; set; }

    protected AdManager.Zone AdZone { get; set; }

    protected bool IsWatching { get; private set; }

    public bool IsVideoAvailable
    {
        get { return isVideoAvailable; }
        protected set
        {
            bool oldIsVideoAvailable = isVideoAvailable;

            // Only a change logs, refreshes the button and raises VideoAvailabilityChanged.
            if (oldIsVideoAvailable != value)
            {
                isVideoAvailable = value;
                LogFormatIf(true, "IsVideoAvailable became {0}", value);
                UpdateQuestButtonState();
                RaiseVideoAvailabilityChanged(value);
            }
        }
    }

    public bool IsQuestButtonActive
    {
        get { return isQuestButtonActive; }
        protected set
        {
            if (isQuestButtonActive == value)
            {
                return;
            }

            isQuestButtonActive = value;
            QuestButtonStateChanged(this, value);
        }
    }

    /// <summary>
    /// Anyone may force the button on; only subclasses can read the flag.
    /// </summary>
    public bool IsQuestButtonStateForcedActive
    {
        protected get { return isQuestButtonStateForcedActive; }
        set
        {
            if (isQuestButtonStateForcedActive == value)
            {
                return;
            }

            isQuestButtonStateForcedActive = value;
            UpdateQuestButtonState();
        }
    }

    public abstract bool CheckVideoAvailability(bool log);

    public virtual void Dispose()
    {
        SaveGameService.Instance.LoadedMultiple -= OnSaveGameLoaded;
        AdManager.Instance.RewardEarned -= OnRewardEarned;
        AdManager.Instance.PendingRewardEarned -= OnPendingRewardEarned;
        AdManager.Instance.AdFinished -= OnVideoFinished;
        AdManager.Instance.AdAvailabilityChanged -= OnAdAvailabilityChanged;
    }

    public virtual void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        OnSave(videoQuestPrefix, saverLocal, saverServer);
        
        saverServer.SaveItem(videoQuestPrefix + "LastRewardTime", LastRewardTime);
        saverServer.SaveItem(videoQuestPrefix + "IsWaitingForClaim", IsWaitingForClaim);
    }

    public virtual void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        // Fields are set directly here; OnSaveGameLoaded refreshes availability and the button
        // afterwards.
        OnLoad(videoQuestPrefix, loaderLocal, loaderServer);

        // A missing save means no reward yet and nothing to claim.
        LastRewardTime = loaderServer.LoadItem(videoQuestPrefix + "LastRewardTime", DateTime.MinValue);
        IsWaitingForClaim = loaderServer.LoadItem(videoQuestPrefix + "IsWaitingForClaim", false);
    }

    private void OnSaveGameLoaded()
    {
        CheckVideoAvailability(true);
        UpdateQuestButtonState();
    }

    private void OnRewardEarned(AdManager.Zone zone)
    {
        // Events for other zones, or arriving when this quest did not start a video, are ignored.
        if (!IsWatching || zone != AdZone)
        {
            return;
        }

        GiveRewardOnEarn(false);
    }

    private void OnPendingRewardEarned(AdManager.Zone zone)
    {
        // Pending rewards are accepted without the watching check.
        if (zone != AdZone)
        {
            return;
        }

        GiveRewardOnEarn(true);
    }

    private void GiveRewardOnEarn(bool isPendingReward)
    {
        ResetQuest();
        bool oldIsWaitingForClaim = IsWaitingForClaim;
        IsWaitingForClaim = true;

        // An inactive button is switched on by the refresh; an active one would not change, so
        // listeners are told directly, but only when this is a new claim.
        if (!IsQuestButtonActive)
        {
            UpdateQuestButtonState();
        }
        else if (!oldIsWaitingForClaim)
        {
            QuestButtonStateChanged(this, true);
        }

        // Uses the non-pausable NTP date.
        LastRewardTime = ConfigAndDateLoader.Instance.NTPBasedDateNotPausable;

        // The subclass hook runs last, after IsWaitingForClaim is already true.
        OnRewardEarned(isPendingReward);
    }

    protected virtual void OnRewardEarned(bool isPendingReward)
    {
    }

    private void OnVideoFinished(AdManager.Zone zone)
    {
        if (!IsWatching || zone != AdZone)
        {
            return;
        }

        IsWatching = false;
        CheckVideoAvailability(false);
        VideoFinished();
    }

    private void OnAdAvailabilityChanged(bool isAvailable, AdManager.Zone zone)
    {
        if (zone != AdZone)
        {
            return;
        }

        CheckVideoAvailability(true);
    }

    public void PlayVideo()
    {
        // A second PlayVideo while watching only logs a warning.
        if (IsWatching)
        {
            Debug.LogWarning("VideoQuest.PlayVideo, already watching video");
            return;
        }

        if (IsVideoAvailable)
        {
            // Set before ShowAd so reward and finish events for the zone are accepted; the recheck
            // below then reports unavailable while watching.
            IsWatching = true;
            AdManager.Instance.ShowAd(AdZone);
            CheckVideoAvailability(false);
        }
        else
        {
            WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get("quest.video.notReady"));
        }
    }

    public virtual QuestReward ClaimReward(bool animate)
    {
        Debug.LogFormat("{0} ClaimReward", GetType());

        if (!IsWaitingForClaim)
        {
            throw new InvalidOperationException("!IsWaitingForClaim");
        }

        // Read before IsWaitingForClaim is cleared, since a subclass Reward may depend on it, as
        // VictoryVideoQuest's does.
        QuestReward result = Reward;
        IsWaitingForClaim = false;
        UpdateQuestButtonState();
        result.Give(animate);
        Claimed();

        return result;
    }

    protected void RaiseVideoAvailabilityChanged(bool isAvailable)
    {
        VideoAvailabilityChanged(isAvailable);
    }

    protected void LogFormatIf(bool log, string format, params object[] args)
    {
        // Formatting happens only when logging is requested.
        if (log)
        {
            Plugins.IOSLogger.Log(GetType() + " " + string.Format(format, args));
        }
    }

    protected virtual bool CheckIsVideoAvailable(bool log)
    {
        if (IsWatching)
        {
            LogFormatIf(log, "watching video");
            return false;
        }

        if (!AdManager.Instance.IsAdAvailable(AdZone))
        {
            LogFormatIf(log, "no video for zone {0}", AdZone);
            return false;
        }

        return true;
    }

    protected virtual bool NotEnoughStars(bool log)
    {
        int hasStars = MissionsStorage.Instance.GetTotalEarnedStars();
        int needStars = WebConfigParams.Instance.VideoUnlockStars;

        // True means the quest is still locked because earned stars are below the configured
        // unlock count.
        if (hasStars < needStars)
        {
            LogFormatIf(log, "need more stars, hasStars {0} < needStars {1}", hasStars, needStars);
            return true;
        }

        return false;
    }

    protected void UpdateQuestButtonState()
    {
        // Forcing or a pending claim keeps the button on even when no video is available.
        IsQuestButtonActive = isQuestButtonStateForcedActive || IsWaitingForClaim || IsVideoAvailable;
    }

    public virtual void Reject()
    {
    }
}
