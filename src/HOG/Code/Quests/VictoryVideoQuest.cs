/*
 * Offers a rewarded video after a mission win, paying a configured bonus for the first three-star
 * result and/or the first victory on that mission. OnMissionWon sets the canWatch flags that make
 * the video available. When the ad reward arrives, those flags move into the saved needGive flags,
 * which Reward combines and ClaimReward clears. For a pending reward, which the base accepts even
 * when not watching, the needGive flags are rebuilt from MissionsStorage's last-mission ids
 * instead, because the canWatch flags and mission are not saved.
 */
using SaveGame;

public class VictoryVideoQuest : VideoQuest
{
    /// <summary>
    /// Not saved, so after a load the video stays unavailable until the next win sets it.
    /// </summary>
    private MissionInfo mission;
    private bool canWatchForFirstThreeStars;
    private bool canWatchForFirstVictory;

    private bool needGiveFirstThreeStarsReward;
    private bool needGiveFirstVictoryReward;

    private QuestReward firstThreeStarsRewardConfig;
    private QuestReward firstVictoryRewardConfig;

    public VictoryVideoQuest(string questPrefix) : base(questPrefix)
    {
        AdZone = AdManager.Zone.Victory;
        MissionsStorage.Instance.MissionWon += OnMissionWon;
        firstThreeStarsRewardConfig = QuestReward.Parse(WebConfigParams.Instance.VideoRewardFirstThreeStars);
        firstVictoryRewardConfig = QuestReward.Parse(WebConfigParams.Instance.VideoRewardFirstVictory);
    }

    public QuestReward FirstThreeStarsRewardIfCanWatch
    {
        // Hands out clones, so callers never get the parsed config objects themselves.
        get { return canWatchForFirstThreeStars ? firstThreeStarsRewardConfig.Clone() : null; }
    }

    public QuestReward FirstVictoryRewardIfCanWatch
    {
        get { return canWatchForFirstVictory ? firstVictoryRewardConfig.Clone() : null; }
    }

    public override QuestReward Reward
    {
        get
        {
            // Outside a pending claim an empty reward is returned.
            if (!IsWaitingForClaim)
            {
                return new QuestReward();
            }

            QuestReward firstThreeStarsReward = needGiveFirstThreeStarsReward
                ? firstThreeStarsRewardConfig.Clone()
                : null;
            QuestReward firstVictoryReward = needGiveFirstVictoryReward ? firstVictoryRewardConfig.Clone() : null;

            // One flag alone yields its own reward; with both set, the two are added with the +
            // operator.
            if (firstThreeStarsReward == null)
            {
                return firstVictoryReward;
            }
            else if (firstVictoryReward == null)
            {
                return firstThreeStarsReward;
            }
            else
            {
                return firstThreeStarsReward + firstVictoryReward;
            }
        }
    }

    public override void Dispose()
    {
        MissionsStorage.Instance.MissionWon -= OnMissionWon;
        base.Dispose();
    }

    private void OnMissionWon(int missionId, int stars, int oldStarsRecord, int newStarsRecord)
    {
        mission = MissionsStorage.Instance.GetMission(missionId);
        // For example: old 0, new 3 sets both flags; old 2, new 3 sets only three stars; old 1,
        // new 2 sets neither, so the video stays unavailable.
        canWatchForFirstThreeStars = newStarsRecord == 3 && oldStarsRecord < 3;
        canWatchForFirstVictory = oldStarsRecord == 0;
        CheckVideoAvailability(true);
    }

    public override bool CheckVideoAvailability(bool log = false)
    {
        return IsVideoAvailable = CheckIsVideoAvailable(log);
    }

    protected override bool CheckIsVideoAvailable(bool log)
    {
        // No win has been seen since construction.
        if (mission == null)
        {
            return false;
        }

        if (NotEnoughStars(log))
        {
            return false;
        }

        if (!canWatchForFirstThreeStars && !canWatchForFirstVictory)
        {
            LogFormatIf(log, "not first three stars and not first win, mission {0}", mission.Id);
            return false;
        }

        return base.CheckIsVideoAvailable(log);
    }

    public override void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        base.OnSave(saverLocal, saverServer);

        saverServer.SaveItem(VideoQuestPrefix + "NeedGiveFirstThreeStarsReward", needGiveFirstThreeStarsReward);
        saverServer.SaveItem(VideoQuestPrefix + "NeedGiveFirstVictoryReward", needGiveFirstVictoryReward);
    }

    public override void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        base.OnLoad(loaderLocal, loaderServer);

        needGiveFirstThreeStarsReward = loaderServer.LoadItem(VideoQuestPrefix + "NeedGiveFirstThreeStarsReward", false);
        needGiveFirstVictoryReward = loaderServer.LoadItem(VideoQuestPrefix + "NeedGiveFirstVictoryReward", false);
    }

    protected override void OnRewardEarned(bool isPendingReward)
    {
        // Runs after the base has set IsWaitingForClaim, so Reward already reflects the flags set
        // here.
        base.OnRewardEarned(isPendingReward);

        if (isPendingReward)
        {
            needGiveFirstThreeStarsReward = false;
            needGiveFirstVictoryReward = false;

            // Both flags are rebuilt from which recorded mission ids match the last won one.
            int missionToCheck = MissionsStorage.Instance.LastWonMissionId;

            if (MissionsStorage.Instance.LastMaxStarsMissionId == missionToCheck)
            {
                needGiveFirstThreeStarsReward = true;
            }

            if (MissionsStorage.Instance.LastFirstWonMissionId == missionToCheck)
            {
                needGiveFirstVictoryReward = true;
            }

            // The fallback grants the three-star reward when the last played mission is the last
            // won one and no max-stars mission is recorded.
            if (MissionsStorage.Instance.LastPlayedMissionId == missionToCheck && 
                !needGiveFirstThreeStarsReward &&
                !needGiveFirstVictoryReward &&
                MissionsStorage.Instance.LastMaxStarsMissionId == 0 /* записываем на полностью новую карту т.е. без звёзд */
                )
            {
                needGiveFirstThreeStarsReward = true;
            }

            // A pending reward with no reason found throws instead of leaving an empty claim.
            if (!needGiveFirstThreeStarsReward && !needGiveFirstVictoryReward)
            {
                string message = string.Format(
                    "OnRewardEarned but haven't reasons to give reward. LastPlayedMissionId {0}; LastMaxStarsMissionId {1}; missionToCheck {2}",
                    MissionsStorage.Instance.LastPlayedMissionId, MissionsStorage.Instance.LastMaxStarsMissionId, missionToCheck);
                throw new System.Exception(message);
            }
        }
        else
        {
            // Normal path: the offer that was shown becomes the reward owed, and the offer is
            // consumed, so the next availability check turns the video off.
            needGiveFirstThreeStarsReward = canWatchForFirstThreeStars;
            needGiveFirstVictoryReward = canWatchForFirstVictory;
            canWatchForFirstThreeStars = false;
            canWatchForFirstVictory = false;
        }
    }

    public override QuestReward ClaimReward(bool animate)
    {
        // The base reads Reward before the flags are cleared here.
        QuestReward result = base.ClaimReward(animate);
        needGiveFirstThreeStarsReward = false;
        needGiveFirstVictoryReward = false;

        return result;
    }
}
