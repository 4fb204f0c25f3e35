/*
 * Answers weekly event commands locally. The helper checks each request first, then it is wrapped
 * in a FakeCommand and run as a coroutine on Game. That coroutine waits half a real second and
 * then runs its success or failure branch, depending on CommandToFail. The static State is rebuilt
 * from WeeklyEventData timings once the current event ends, and posted results accumulate into it.
 * State requests read a copy made by CreateResponse. Every running coroutine is listed in
 * activeCommands, so the waiting indicator starts per command and stops when the list empties or
 * CleanupBeforeOnLoad stops them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The events server's stand-in: holds the events of the weekly schedule and the player's results in memory (the total,
// the attempts and the best start from the saved personal score) and answers each command after a short delay. The debug
// menu edits its events and can make one kind of command fail.
public class WECommunicationFake : IWeeklyEventCommunication
{
    /// <summary>
    /// One pending request. CommandToFail, checked at run time, decides whether its failure or
    /// success branch runs.
    /// </summary>
    public class FakeCommand
    {
        public enum CommandTypes
        {
            None,
            State,
            Start,
            Reward,
            Post
        }

        private readonly Action onSuccess;
        private readonly Action onFail;

        public FakeCommand(CommandTypes type, Action onSuccess, Action onFail)
        {
            Type = type;
            this.onSuccess = onSuccess;
            this.onFail = onFail;
        }

        public CommandTypes Type { get; private set; }

        public void Execute()
        {
            // CommandToFail is read when the command executes, not when it is queued, so a change
            // also affects commands already waiting. Its default, None, lets every command
            // succeed.
            if (CommandToFail == Type)
            {
                onFail();
            }
            else
            {
                onSuccess();
            }
        }
    }

    /// <summary>
    /// Seconds of real time each command waits before answering.
    /// </summary>
    private const float ResponseDelay = 0.5f;
    private const int FakeErrorCode = 500;
    /// <summary>
    /// Serves as both the player's rank and the user count, since the results hold only this
    /// player.
    /// </summary>
    private const int OnlyPlayerPosition = 1;

    /// <summary>
    /// Event types cycle by id: id 7 gives 7 % 3 = 1, which is WallMart.
    /// </summary>
    private static readonly WeeklyEvent.EventTypes[] EventTypesInTurn =
    {
        WeeklyEvent.EventTypes.CornFarm,
        WeeklyEvent.EventTypes.WallMart,
        WeeklyEvent.EventTypes.Rage
    };

    public static WeeklyEvent.EventServerState State { get; private set; }

    public static FakeCommand.CommandTypes CommandToFail { get; set; }

    public event Action RequestStateSucess = delegate { };
    public event Action RequestStateFail = delegate { };
    public event WeeklyEvent.RewardSuccessDelegate RewardByTopSuccess = delegate { };
    public event Action RewardByTopFail = delegate { };
    public event Action StartSuccess = delegate { };
    public event Action StartFail = delegate { };
    public event Action SendResultsSuccess = delegate { };
    public event Action SendResultsFail = delegate { };
    public event Action StartWaitingIndicator = delegate { };
    public event Action StopWaitingIndicator = delegate { };

    private readonly List<IEnumerator> activeCommands = new List<IEnumerator>();

    private WeeklyEventCommunicationHelper Helper => WeeklyEventManager.Instance.CommuncationHelper;

    private static int Now => TimeUtils.ConvertToUnixTimestamp(ConfigAndDateLoader.Instance.NTPBasedDate);

    public static void ValidateState()
    {
        // The state holds until the current event's End passes; after that it is rebuilt below.
        if (State != null && Now < State.Current.End)
        {
            return;
        }

        WeeklyEventData data = WeeklyEventManager.Instance.EventData;
        bool isUpcoming = data.EventState == WeeklyEventData.EventStates.Inactive || data.EventState == WeeklyEventData.EventStates.Preparation;
        // In the inactive or preparation phase, the event after CurrentEventId is used.
        int id = data.CurrentEventId + (isUpcoming ? 1 : 0);
        // Start is counted back from the reward notification time. With the notification at T, 1
        // day of reward waiting and 6 active days, start is T minus 7 days.
        int start = TimeUtils.ConvertToUnixTimestamp(data.TimeToGetRewardNotification - data.RewardWaitingStateDuration - data.ActiveStateDuration);
        var cycle = data.ActiveStateDuration + data.RewardWaitingStateDuration + data.InactiveStateDuration + data.PreparationStateDuration;
        WeeklyEvent.EventScore savedScore = WeeklyEventManager.Instance.PersonalScore;
        // A saved score counts only if it belongs to this id. Otherwise the player starts with no
        // attempts, no best and no total.
        int? total = savedScore != null && savedScore.EventID == id ? savedScore.Score : (int?)null;

        State = new WeeklyEvent.EventServerState
        {
            Current = CreateEvent(id, start),
            Next = CreateEvent(id + 1, start + (int)cycle.TotalSeconds),
            Me = new WeeklyEvent.PlayerResults { Attempt = total.HasValue ? savedScore.Attempts : 0, Best = total.HasValue ? savedScore.Best : (int?)null, Total = total },
            Kills = total ?? 0,
            Top = new WeeklyEvent.TopListPlayer[0],
            Friends = new WeeklyEvent.TopListPlayer[0]
        };
    }

    private static WeeklyEvent.EventInfo CreateEvent(int id, int start)
    {
        WeeklyEventData data = WeeklyEventManager.Instance.EventData;
        // Inactive is start plus the active span, and End is Inactive plus the reward wait. Start
        // 1000 with 600 s active and 100 s waiting gives 1600 and 1700.
        int inactive = start + (int)data.ActiveStateDuration.TotalSeconds;

        return new WeeklyEvent.EventInfo
        {
            ID = id,
            EventType = WeeklyEventManager.Instance.ItsTimeToXmas() ? WeeklyEvent.EventTypes.Xmas : EventTypesInTurn[id % EventTypesInTurn.Length],
            Start = start,
            Inactive = inactive,
            End = inactive + (int)data.RewardWaitingStateDuration.TotalSeconds
        };
    }

    public void CleanupBeforeOnLoad()
    {
        // Stops each listed coroutine. A single indicator stop is raised, and only when some
        // commands were pending.
        foreach (var command in activeCommands)
        {
            Game.Instance.StopCoroutine(command);
        }
        if (activeCommands.Count > 0)
        {
            activeCommands.Clear();
            StopWaitingIndicator();
        }
    }

    public void RequestState(bool isLightRequest, bool isUserActionRequest)
    {
        // Throttled by the helper; a refused request raises neither success nor failure.
        if (!Helper.NeedRequestServerState(isLightRequest))
        {
            return;
        }

        Run(new FakeCommand(FakeCommand.CommandTypes.State, () =>
        {
            // Rebuilt at answer time, so an event that ended during the delay is replaced first.
            ValidateState();
            WeeklyEventManager.Instance.SetServerState(CreateResponse(isLightRequest), isLightRequest);
            RequestStateSucess();
        }, () =>
        {
            WeeklyEventManager.Instance.ShowErrorNativeAlert(FakeErrorCode, isUserActionRequest, "fake state error");
            RequestStateFail();
        }));
    }

    public void RequestRewardByTop()
    {
        if (!Helper.CanClaimRewardByTop())
        {
            return;
        }

        Run(new FakeCommand(FakeCommand.CommandTypes.Reward, () =>
        {
            // Reports the player first of one, with no neighbours.
            RewardByTopSuccess(true, OnlyPlayerPosition, WeeklyEventManager.Instance.EventScoreForGiveRewardByTop, OnlyPlayerPosition, new WeeklyEvent.Neighbour[0]);
        }, () =>
        {
            WeeklyEventManager.Instance.ShowErrorNativeAlert(FakeErrorCode, true, "fake reward error");
            RewardByTopFail();
        }));
    }

    public void RequestStart()
    {
        if (!Helper.CanRequestStartBattle())
        {
            return;
        }

        Run(new FakeCommand(FakeCommand.CommandTypes.Start, () => StartSuccess(), () =>
        {
            WeeklyEventManager.Instance.ShowErrorNativeAlert(FakeErrorCode, true, "fake start error");
            StartFail();
        }));
    }

    public void SendResults(int currentBattleScore)
    {
        WeeklyEventManager manager = WeeklyEventManager.Instance;
        WeeklyEvent.EventInfo activeEvent = manager.ActiveEvent;

        // Without an active event, or without a saved score for it, the post fails at once, with
        // no delay and no waiting indicator.
        if (activeEvent == null || manager.PersonalScore == null || activeEvent.ID != manager.PersonalScore.EventID)
        {
            NativeAlert.Instance.Show(LocalizationManager.Instance.Get("weeklyevent.menu.error.sendBattleResult.invalidEvent"), null);
            SendResultsFail();
            return;
        }

        // These are set before the command runs, so they stay set even if the post then fails.
        manager.EventIdForGiveRewardByTop = manager.PersonalScore.EventID;
        manager.EventTypeForGiveRewardByTop = manager.PersonalScore.EventType;
        manager.EventScoreForGiveRewardByTop = manager.PersonalScore.Score;
        // The deck is read now, while the nick is read only when the command succeeds.
        int[] deck = manager.GetBattleDeckInfo(WeeklyEventManager.IsEventUseUnitsDeck(activeEvent.EventType));

        Run(new FakeCommand(FakeCommand.CommandTypes.Post, () =>
        {
            ValidateState();
            AddResult(currentBattleScore, deck, manager.OnStartEventBattleLocalPlayerAlias);
            SendResultsSuccess();
        }, () =>
        {
            manager.ShowErrorNativeAlert(FakeErrorCode, true, "fake post error");
            SendResultsFail();
        }));
    }

    private static void AddResult(int score, int[] deck, string nick)
    {
        // Updates the shared State in place. From an empty state, scores of 40 then 25 give
        // Attempt 2, Best 40 and Total 65, and Kills grows by the same amounts.
        WeeklyEvent.PlayerResults me = State.Me;
        me.Attempt++;
        me.Best = Math.Max(me.Best ?? 0, score);
        me.Total = (me.Total ?? 0) + score;

        State.Kills += score;
        State.Users = OnlyPlayerPosition;
        State.Position = OnlyPlayerPosition;
        State.Top = new[]
        {
            new WeeklyEvent.TopListPlayer { Nick = nick, Best = me.Best.Value, Score = me.Total.Value, Deck = deck }
        };
    }

    private static WeeklyEvent.EventServerState CreateResponse(bool isLightRequest)
    {
        // A light response carries only the event infos. A full one copies Me into a new object,
        // so later posts leave it unchanged, while Top and Friends stay shared arrays.
        var response = new WeeklyEvent.EventServerState { Current = State.Current, Next = State.Next };
        if (!isLightRequest)
        {
            response.Me = new WeeklyEvent.PlayerResults { Attempt = State.Me.Attempt, Best = State.Me.Best, Total = State.Me.Total };
            response.Top = State.Top;
            response.Friends = State.Friends;
            response.Position = State.Position;
            response.Users = State.Users;
            response.Kills = State.Kills;
        }
        return response;
    }

    private void Run(FakeCommand command)
    {
        IEnumerator routine = null;
        // The lambda captures the variable, which already holds the routine when the lambda runs,
        // so the right entry is removed. The null start satisfies definite assignment.
        routine = CoRun(command, () => activeCommands.Remove(routine));
        activeCommands.Add(routine);
        StartWaitingIndicator();
        Game.Instance.StartCoroutine(routine);
    }

    private IEnumerator CoRun(FakeCommand command, Action onFinished)
    {
        // Uses real time, so a paused Time.timeScale does not hold answers back.
        yield return new WaitForSecondsRealtime(ResponseDelay);

        // The entry is removed, and the indicator stopped once the list is empty, before the
        // callbacks run. A callback that queues a new command therefore starts the indicator
        // again.
        onFinished();
        if (activeCommands.Count == 0)
        {
            StopWaitingIndicator();
        }

        command.Execute();
    }
}
