/*
 * Tracks the runtime state of one TimeBox against the NTP-based date: when it started opening,
 * which rank its reward is locked to, and whether it is still opening or ready to claim. TimeBoxes
 * loads it from and saves it to server storage under a per-box key prefix, listens to its two
 * events and refreshes it through UpdateState. Claiming gives the reward and at once starts the
 * next opening period from now.
 */
using System;
using SaveGame;

// Box info and logic. Controlled by TimeBoxes.
public class TimeBoxInfo
{
    public TimeBoxInfo(TimeBox box)
    {
        Box = box;
    }

    public TimeBox Box { get; private set; }

    public string SaverPrefix
    {
        // For box id 0 the keys become "TimeBox1.0.StartDate" and "TimeBox1.0.openingRank".
        get { return "TimeBox1." + Box.ID + "."; }
    }

    public DateTime StartDate { get; private set; }
    public QuestReward Reward { get { return Box.GetReward(openingRank); } }
    public bool IsTutorial { get; private set; }

    private DateTime Now { get { return ConfigAndDateLoader.Instance.NTPBasedDate; } }
    public TimeSpan Duration { get { return Box.Duration; } }

    //Time info should be persisted and calculated outside
    public event Action<TimeBoxInfo> RewardClaimed = _ => { };
    public event Action<TimeBoxInfo> StateChanged = _ => { };

    public TimeBoxes.BoxState State
    {
        get { return state; }
        // StateChanged fires only on a real change, so repeated refreshes that give the same state
        // stay silent.
        private set
        {
            if (state == value)
                return;
            state = value;
            StateChanged(this);
        }
    }

    public TimeSpan TimeRemaining
    {
        get
        {
            if (State != TimeBoxes.BoxState.Opening)
                return TimeSpan.Zero;

            return StartDate + Box.Duration - Now;
        }
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer, bool isTutorial)
    {
        DateTime now = Now;

        IsTutorial = isTutorial;
        DateTime startDate;
        if (loaderServer.LoadItem(SaverPrefix + "StartDate", out startDate, DateTime.MinValue))
        {
            StartDate = startDate;
        }
        else if (isTutorial)
        {
            StartDate = DateTime.MinValue;
        }
        else
        {
            StartDate = now;
        }

        // The tutorial box always uses rank 1 and never stores it; a regular box with no saved
        // rank locks in the current player level.
        if (isTutorial)
            openingRank = 1;
        else if (!loaderServer.LoadItem(SaverPrefix + "openingRank", out openingRank, 1))
            UpdateOpeningRank();

        // Assigns the field rather than the property, so loading raises no StateChanged.
        state = GetState(now);
    }

    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        saverServer.SaveItem(SaverPrefix + "StartDate", StartDate);
        if (!IsTutorial)
            saverServer.SaveItem(SaverPrefix + "openingRank", openingRank);
    }

    public void OnFirstShow()
    {
        // A regular box always restarts its timer here; the tutorial box starts only if it has
        // never started.
        if (StartDate == DateTime.MinValue || !IsTutorial)
            StartAutoBox();
    }

    private void StartAutoBox()
    {
        DateTime now = Now;
        StartDate = now;
        UpdateOpeningRank();
        UpdateState(now);
    }

    public QuestReward ClaimRewardWithAnimating()
    {
        if (State != TimeBoxes.BoxState.ReadyToClaim)
        {
            UnityEngine.Debug.LogWarning("ClaimReward, invalid state: " + State);
            return null;
        }

        // The reward is read before StartAutoBox, because that call re-locks openingRank to the
        // current player level and would change what is given.
        QuestReward reward = Reward;
        //We would like to animate some currencies, so we can't use TryClaim.
        //For now, we do call claim directly
        reward.Give(seed: DropManager.RandomSeed.Common);
        StartAutoBox();
        RewardClaimed(this);
        return reward;
    }

    private TimeBoxes.BoxState GetState(DateTime date)
    {
        if (StartDate == DateTime.MinValue)
            return TimeBoxes.BoxState.Opening;
        DateTime now = Now;
        if (now < StartDate + Duration)
            return TimeBoxes.BoxState.Opening;
        return TimeBoxes.BoxState.ReadyToClaim;
    }

    // Makes a box to be able to claim it
    public void ForceEnd()
    {
        if (State == TimeBoxes.BoxState.Opening)
        {
            DateTime now = Now;
            // The extra millisecond puts the end strictly before now: with Duration 4h and now
            // 12:00, start becomes 07:59:59.999 and the end 11:59:59.999, so GetState returns
            // ReadyToClaim.
            StartDate = now - Duration - TimeSpan.FromMilliseconds(1);
            UpdateState(now);
        }
    }

    private void UpdateOpeningRank()
    {
        openingRank = IsTutorial ? 1 : RankStorage.Instance.PlayerLevel;
    }

    public void UpdateState(DateTime date)
    {
        State = GetState(date);
    }

    private int openingRank;
    private TimeBoxes.BoxState state;
}
