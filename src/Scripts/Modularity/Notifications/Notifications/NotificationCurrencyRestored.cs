/// <summary>
/// Schedules a local alert for when a currency's restore cooldown ends, using the RestoreCurrency
/// picked from the notification type. Only SpinsRestored is accepted; any other type throws in the
/// constructor.
/// </summary>
public class NotificationCurrencyRestored : Notification
{
    private RestoreCurrency target;

    public NotificationCurrencyRestored(NotificationType type) :
        base(type, true, true)
    {
        switch (type)
        {
            case NotificationType.SpinsRestored:
                target = MoneyManager.Instance.GetRestoreCurrency(InGameCurrencies.Spins);
                break;
            default:
                throw new System.Exception("Unknown type for NotificationCurrencyRestored " + type);
        }
    }

    public override void Setup()
    {
        base.Setup();
        WillSchedule = false;
        if (!TimeBoxes.Instance.IsFeatureAvailable)
            return;

        var timeLeft = target.GetTimeLeft();
        // GetTimeLeft returns zero once the cooldown has passed, so a claimable currency gets no
        // alert.
        if (timeLeft.Ticks == 0)
            return;

        WillSchedule = true;
        FireAfter = timeLeft;
        // The alert text key ends with the currency name, so each currency needs its own
        // localization entry.
        AlertBody = LocalizationManager.Instance.Get("notification.restoreCooldownComplete." + target.Currency);
    }
}
