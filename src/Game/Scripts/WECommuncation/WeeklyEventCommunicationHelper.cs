/*
 * Decides whether a weekly event request may go out. State requests are throttled by two
 * timestamps, while battle starts and reward claims are checked against the active event on the
 * NTP-based clock. Reset clears the timestamps so the next request passes.
 */
using System;
using Leaderboards;

// Tells the weekly events' communication when it may ask the server: how often for the state, when to start a battle
// and when to claim the reward by top.
public class WeeklyEventCommunicationHelper
{
    private static readonly TimeSpan LightRequestInterval = TimeSpan.FromMinutes(1);
    private static readonly TimeSpan HeavyRequestInterval = TimeSpan.FromSeconds(10);

    /// <summary>
    /// MinValue lets the first request of each kind pass.
    /// </summary>
    private DateTime lastLightRequest = DateTime.MinValue;
    private DateTime lastHeavyRequest = DateTime.MinValue;

    private bool IsFakeCommunication => WeeklyEventManager.Instance.Communication is WECommunicationFake;

    private static int Now => TimeUtils.ConvertToUnixTimestamp(ConfigAndDateLoader.Instance.NTPBasedDate);

    public bool IsOnlyLightRequestAvailable()
    {
        return !IsFakeCommunication && !LeaderboardService.Instance.IsAuthenticated;
    }

    public bool NeedRequestServerState(bool isLightRequest)
    {
        DateTime now = ConfigAndDateLoader.Instance.NTPBasedDate;
        // A light request is refused within a minute of any granted request. A full request is
        // refused only if that minute has not passed and the last full request is under 10 s old.
        // For example: a full request at 0 s, another full at 5 s is refused, a full at 15 s is
        // granted, and a light at 30 s is refused.
        if (now - lastLightRequest < LightRequestInterval && (isLightRequest || now - lastHeavyRequest < HeavyRequestInterval))
        {
            return false;
        }

        lastLightRequest = now;
        if (!isLightRequest)
        {
            lastHeavyRequest = now;
        }
        return true;
    }

    public void Reset()
    {
        lastLightRequest = DateTime.MinValue;
        lastHeavyRequest = DateTime.MinValue;
    }

    public bool CanClaimRewardByTop()
    {
        WeeklyEventManager manager = WeeklyEventManager.Instance;
        if (!manager.EventIdForGiveRewardByTop.HasValue)
        {
            return false;
        }

        WeeklyEvent.EventInfo activeEvent = manager.ActiveEvent;
        // Needs a stored event id. The claim is then allowed once that event is no longer the
        // active one, or once the active event has reached Inactive.
        return activeEvent == null || activeEvent.ID != manager.EventIdForGiveRewardByTop.Value || Now >= activeEvent.Inactive;
    }

    public bool CanRequestStartBattle()
    {
        WeeklyEvent.EventInfo activeEvent = WeeklyEventManager.Instance.ActiveEvent;
        return activeEvent != null && Now < activeEvent.Inactive && (IsFakeCommunication || LeaderboardService.Instance.IsAuthenticated);
    }
}
