/*
 * Schedules a roulette reminder for tomorrow, at the same time of day as the last launch. It is
 * skipped if the roulette was never launched, or if the last launch is not before the current
 * local time.
 */
using System;

/// <summary>
/// Напоминает пользователю про рулетку, если он не пытался в нее сыграть
/// </summary>
public class NotificationRoulette : Notification
{
    public NotificationRoulette()
        : base(type: NotificationType.Roulette, needDropIfActionCompleted: true, needDropOnAppLaunch: true)
    {
    }

    public override void Setup()
    {
        var lastLaunchDate = RouletteManager.Instance.LastLaunchDate;
        if (!lastLaunchDate.HasValue)
        {
            WillSchedule = false;
            return;
        }

        //сегодня уже крутил рулетку, ничего планировать не нужно
        if (lastLaunchDate.Value >= TimeManager.Instance.LocalDate)
        {
            WillSchedule = false;
            return;
        }

        var nextDayDate = TimeManager.Instance.LocalDate.AddDays(1).Date;
        // Example: the last launch was at 14:30 and it is now 20:00 on day D. The reminder targets
        // D+1 at 14:30, so FireAfter is 18h30m.
        var nextDayNotification = nextDayDate + lastLaunchDate.Value.TimeOfDay;
        // Tomorrow's midnight plus a non-negative time of day should always be later than now. If
        // it is not, an exception reports both values.
        if (nextDayNotification <= TimeManager.Instance.LocalDate)
        {
            var msg = string.Format("NotificationRoulette: nextDayNotification {0} <= TimeManager.Instance.LocalDate {1}",
                nextDayNotification, TimeManager.Instance.LocalDate);
            throw new Exception(msg);
        }

        WillSchedule = true;
        FireAfter = nextDayNotification - TimeManager.Instance.LocalDate;
        AlertBody = LocalizationManager.Instance.Get("notification.roulette");
    }
}
