/// <summary>
/// Напоминает пользователю про ивент, если он еще не был выполнен
/// </summary>
public class NotificationNoOneEventTry : Notification
{
    /// <summary>
    /// Reminds the player about the weekly event at the event's soon-to-be-completed time, and only
    /// while the feature is available. CanCompleteAction is true only when the player's event entry
    /// exists and has no attempts. The notification is dropped on app launch and when its action is
    /// completed.
    /// </summary>
    public NotificationNoOneEventTry()
        : base(type: NotificationType.NoOneEventTry, needDropIfActionCompleted: true, needDropOnAppLaunch: true)
    {

    }

    public override bool CanCompleteAction
    {
        get
        {
            var result = WeeklyEventManager.Instance.Me != null && WeeklyEventManager.Instance.Me.Attempt <= 0;
            return result;
        }
    }

    public override void Setup()
    {
        base.Setup();

        if (!WeeklyEventManager.Instance.IsFeatureAvailable)
        {
            WillSchedule = false;
        }
        else
        {
            WillSchedule = true;

            AlertBody = LocalizationManager.Instance.Get("notification.WeeklyEventLeftTwelveHours");

            // FireAfter is the event's notification moment minus the NTP-based current time, so it
            // is negative if that moment has already passed.
            FireAfter = WeeklyEventManager.Instance.EventData.TimeToSoonToBeCompletedNotification - ConfigAndDateLoader.Instance.NTPBasedDate;
        }
    }
}
