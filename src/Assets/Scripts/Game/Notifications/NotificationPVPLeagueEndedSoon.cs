/*
 * Schedules a reminder one hour before the current PVP league ends, measured against the NTP-based
 * clock, with the same availability checks as the league-ended notification.
 */
using System;

/// <summary>
/// Напоминает пользователю про конец текущей лиги за час до него
/// </summary>
public class NotificationPVPLeagueEndedSoon : Notification
{
    static readonly TimeSpan PvpLeagueEndedSoonNotificationDelay = TimeSpan.FromMinutes(60.0);

    public NotificationPVPLeagueEndedSoon()
        : base(NotificationType.PVPLeagueEndedSoon, needDropIfActionCompleted: false, needDropOnAppLaunch: true)
    {
    }

    public override void Setup()
    {
        base.Setup();
        WillSchedule = false;
        if (PVPManager.Instance.PVPAvailabilityState != PVPManager.PVPAvailability.FightAvailable || PVPScheduler.Instance.LeagueEndsAt == DateTime.MinValue)
        {
            return;
        }

        // Example: the league ends in 3 hours, so FireAfter is 2 hours. If it ends in 50 minutes,
        // the end minus one hour is already past and nothing is scheduled.
        if (PVPScheduler.Instance.LeagueEndsAt - PvpLeagueEndedSoonNotificationDelay > ConfigAndDateLoader.Instance.NTPBasedDate)
        {
            WillSchedule = true;
            FireAfter = PVPScheduler.Instance.LeagueEndsAt - ConfigAndDateLoader.Instance.NTPBasedDate - PvpLeagueEndedSoonNotificationDelay;
            AlertBody = LocalizationManager.Instance.Get("notification.pvpLeagueEndedSoon");
        }
    }
}
