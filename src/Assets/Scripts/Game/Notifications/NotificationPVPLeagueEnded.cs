/*
 * Schedules a notification for the moment the current PVP league ends, measured against the
 * NTP-based clock. The constructor subscribes to PVPScheduler's NeedShowNotificationChanged. When
 * that flag turns false, RaisePossibleActionCompleted is raised, and CanCompleteAction reports the
 * same flag.
 */
using System;

/// <summary>
/// Напоминает пользователю про конец текущей лиги
/// </summary>
public class NotificationPVPLeagueEnded : Notification
{
    public NotificationPVPLeagueEnded()
        : base(NotificationType.PVPLeagueEnded, needDropIfActionCompleted: true, needDropOnAppLaunch: false)
    {
        PVPScheduler.Instance.NeedShowNotificationChanged += OnNeedShowNotificationChanged;
    }

    public override bool CanCompleteAction
    {
        get
        {
            var result = PVPScheduler.Instance.NeedShowNotification;
            return result;
        }
    }

    public override void Setup()
    {
        base.Setup();
        WillSchedule = false;
        // Nothing is scheduled unless fights are available and an end date exists;
        // DateTime.MinValue means no end date.
        if (PVPManager.Instance.PVPAvailabilityState != PVPManager.PVPAvailability.FightAvailable || PVPScheduler.Instance.LeagueEndsAt == DateTime.MinValue)
        {
            return;
        }

        // If the end has already passed, WillSchedule stays false.
        if (PVPScheduler.Instance.LeagueEndsAt > ConfigAndDateLoader.Instance.NTPBasedDate)
        {
            WillSchedule = true;
            FireAfter = PVPScheduler.Instance.LeagueEndsAt - ConfigAndDateLoader.Instance.NTPBasedDate;
            AlertBody = LocalizationManager.Instance.Get("notification.pvpLeagueEnded");
        }
    }

    private void OnNeedShowNotificationChanged()
    {
        if (!PVPScheduler.Instance.NeedShowNotification)
        {
            RaisePossibleActionCompleted();
        }
    }
}
