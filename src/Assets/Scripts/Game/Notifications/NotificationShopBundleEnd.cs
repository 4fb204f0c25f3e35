/*
 * Schedules a reminder two hours before the active ShopBundle discount ends. The text is looked up
 * by the bundle's name. Each missing piece leaves WillSchedule false: no current discount, an
 * element of another kind, too little time left, or no localization entry.
 */
using System;

/// <summary>
/// Напоминает пользователю про окончание действия бандла ShopBundle
/// </summary>
public class NotificationShopBundleEnd : Notification
{
    public NotificationShopBundleEnd()
        : base(NotificationType.ShopBundleEnd, needDropIfActionCompleted: true, needDropOnAppLaunch: true)
    {
    }

    public override void Setup()
    {
        WillSchedule = false;

        var currentDiscount = DiscountsManager.Instance.Services[Discount.ServiceTypes.ShopBundle].Current;
        if (currentDiscount == null)
        {
            return;
        }

        var currentElement = currentDiscount.Element as DiscountElementShopBundle;
        if (currentElement == null)
        {
            return;
        }

        var timeBeforeEnd = TimeSpan.FromHours(2);
        var timeLeft = DiscountsManager.Instance.GetTimeLeft(Discount.ServiceTypes.ShopBundle);
        // Example: 5 hours left gives FireAfter 3 hours. With 2 hours or less left, nothing is
        // scheduled.
        if (timeLeft <= timeBeforeEnd)
        {
            return;
        }

        // A bundle with no localization key of its own gets no notification.
        var localizationKey = "notification.ShopBundleEnd." + currentElement.Bundle;
        if (!LocalizationManager.Instance.Contains(localizationKey))
        {
            return;
        }

        WillSchedule = true;
        FireAfter = timeLeft - timeBeforeEnd;
        AlertBody = LocalizationManager.Instance.Get(localizationKey);
    }
}
