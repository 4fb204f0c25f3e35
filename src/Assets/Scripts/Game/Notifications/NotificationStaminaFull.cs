/*
 * Schedules a notification for when stamina is fully restored, using the remaining time from
 * StaminaManager.
 */
using System;

/// <summary>
/// Напоминает пользователю о том, что его персонажи полностью восстановились
/// </summary>
public class NotificationStaminaFull : Notification
{
    public NotificationStaminaFull()
        : base(type: NotificationType.StaminaFull, needDropIfActionCompleted: false, needDropOnAppLaunch: true)
    {
    }

    public override void Setup()
    {
        var timeUntilStaminaFilled = StaminaManager.Instance.GetTimeUntilStaminaFill();
        // One second or less remaining counts as already full, so nothing is scheduled.
        if (timeUntilStaminaFilled > TimeSpan.FromSeconds(1))
        {
            WillSchedule = true;
            FireAfter = timeUntilStaminaFilled;
            AlertBody = LocalizationManager.Instance.Get("notification.staminaFull");
        }
        else
        {
            WillSchedule = false;
        }
    }
}
