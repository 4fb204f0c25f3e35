/*
 * Runs a rewarded-video quest for coins whose reward grows with each claim in a streak and that
 * enforces a cooldown after the streak ends. Config values are read once in the constructor.
 * Availability is recalculated when the NTP date or the star total changes, and the result is
 * cached in IsVideoAvailable. The cooldown applies only while the streak counter is zero.
 * StartCooldown zeroes the counter and stamps LastRewardTime, so the next check sees the cooldown.
 * Only the streak counter is added to the server save, under VideoQuestPrefix.
 */
using System;

public class CoinsVideoQuest : VideoQuest
{
    QuestReward baseReward, bonusReward;
    TimeSpan cooldown;
    int maxRewardsInARow;

    public CoinsVideoQuest(string questPrefix)
        : base(questPrefix)
    {
        ConfigAndDateLoader.Instance.NTPDateChanged += OnNTPDateChanged;

        MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;

        AdZone = AdManager.Zone.CoinsQuest;

        baseReward = QuestReward.Parse(WebConfigParams.Instance.VideoCoinsReward, null);
        bonusReward = QuestReward.Parse(WebConfigParams.Instance.VideoCoinsRewardBonus, null);
        cooldown = WebConfigParams.Instance.VideoCoinsCooldown;
        maxRewardsInARow = WebConfigParams.Instance.VideoCoinsMaxRewardsInARow;
    }

    public int RewardsClaimedInARow { get; private set; }

    /// <summary>
    /// The reward is recomputed on every read from the current streak: with 0 claims it is
    /// baseReward, and after 2 claims it is baseReward + 2 × bonusReward.
    /// </summary>
    public override QuestReward Reward => baseReward + bonusReward * RewardsClaimedInARow;

    public override void Dispose()
    {
        ConfigAndDateLoader.Instance.NTPDateChanged -= OnNTPDateChanged;

        MissionsStorage.Instance.TotalEarnedStarsChanged -= OnTotalEarnedStarsChanged;

        base.Dispose();
    }

    void OnNTPDateChanged(DateTime date)
    {
        CheckVideoAvailability(false);
    }

    void OnTotalEarnedStarsChanged(int _, int __)
    {
        CheckVideoAvailability(true);
    }

    public override bool CheckVideoAvailability(bool log)
    {
        return IsVideoAvailable = CheckIsVideoAvailable(log);
    }

    protected override bool CheckIsVideoAvailable(bool log)
    {
        if (NotEnoughStars(log)) return false;

        // Mid-streak videos skip the cooldown entirely; only a fresh streak (counter 0) waits for
        // the cooldown measured from LastRewardTime.
        if (RewardsClaimedInARow == 0)
        {
            // Duration() makes the gap absolute, so a clock that moved backwards still counts as
            // elapsed time instead of going negative.
            var passedTime = (ConfigAndDateLoader.Instance.NTPBasedDateNotPausable - LastRewardTime).Duration();
            if (passedTime < cooldown)
            {
                LogFormatIf(log, "on cooldown, passed {0} < cooldown {1}, remaining {2}", passedTime, cooldown, cooldown - passedTime);
                return false;
            }
        }

        return base.CheckIsVideoAvailable(log);
    }

    public override QuestReward ClaimReward(bool animate)
    {
        var reward = base.ClaimReward(animate);

        // With maxRewardsInARow 3, the third claim raises the counter to 3 and starts the
        // cooldown, which resets it to 0. A limit of 0 or less starts the cooldown on every claim.
        if (++RewardsClaimedInARow >= maxRewardsInARow) StartCooldown();

        return reward;
    }

    public override void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        base.OnSave(saverLocal, saverServer);

        saverServer.SaveItem(VideoQuestPrefix + "RewardsClaimedInARow", RewardsClaimedInARow);
    }

    public override void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        base.OnLoad(loaderLocal, loaderServer);

        RewardsClaimedInARow = loaderServer.LoadItem(VideoQuestPrefix + "RewardsClaimedInARow", RewardsClaimedInARow);
    }

    public override void Reject()
    {
        // A reward that is watched but not yet claimed is left alone, so rejecting then neither
        // ends the streak nor starts the cooldown.
        if (IsWaitingForClaim) return;

        StartCooldown();
    }

    void StartCooldown()
    {
        RewardsClaimedInARow = 0;
        LastRewardTime = ConfigAndDateLoader.Instance.NTPBasedDateNotPausable;
        // Re-checked right away so IsVideoAvailable reflects the new cooldown without waiting for
        // the next date or star event.
        CheckVideoAvailability(true);
    }
}
