/*
 * Schedules a reminder two hours before the active value pack ends, using the ValuePack discount's
 * remaining time.
 */
using System;

/// <summary>
/// Напоминает пользователю про окончание действия бандла ValuePack
/// </summary>
public class NotificationValuePackEnd : Notification
{
    public NotificationValuePackEnd()
        : base(NotificationType.ValuePackEnd, needDropIfActionCompleted: true, needDropOnAppLaunch: true)
    {
    }

    public override void Setup()
    {
        WillSchedule = false;

        var valuePack = Shop.Instance.ActiveValuePack;
        // The enum's default value means there is no active value pack.
        if (valuePack == default(Shop.ShopBundleType))
        {
            return;
        }

        var timeBeforeEnd = TimeSpan.FromHours(2);
        var timeLeft = DiscountsManager.Instance.GetTimeLeft(Discount.ServiceTypes.ValuePack);
        // Example: 3 hours left gives FireAfter 1 hour. With 2 hours or less left, nothing is
        // scheduled.
        if (timeLeft <= timeBeforeEnd)
        {
            return;
        }

        WillSchedule = true;
        FireAfter = timeLeft - timeBeforeEnd;
        AlertBody = LocalizationManager.Instance.Get("notification.ValuePackEnd");
    }
}
