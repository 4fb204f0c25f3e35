/// <summary>
/// Schedules the weekly event started notification whenever the feature is available, and disables
/// scheduling otherwise.
/// </summary>
public class NotificationEventStarted : Notification
{
    public NotificationEventStarted() :
        base(NotificationType.EventStarted, true, true)             // Type                canShow   outdatable
    {
    }

    public override void Setup()
    {
        base.Setup();

        if (!WeeklyEventManager.Instance.IsFeatureAvailable)
        {
            WillSchedule = false;
            return;
        }

        WillSchedule = true;
        AlertBody = LocalizationManager.Instance.Get("notification.WeeklyEventStarted");
        // Delay equals the start notification time minus NTPBasedDate; it is negative once that
        // time has passed.
        FireAfter = WeeklyEventManager.Instance.EventData.TimeToEventStartedNotification - ConfigAndDateLoader.Instance.NTPBasedDate;
    }
}
