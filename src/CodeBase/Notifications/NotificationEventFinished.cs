/// <summary>
/// Schedules the weekly event finished notification only when the feature is available, the local
/// player's total is positive and the event is not inactive. The delay is the reward notification
/// time minus NTPBasedDate.
/// </summary>
public class NotificationEventFinished : Notification
{
    public NotificationEventFinished() :
        base(NotificationType.EventFinished, true, true)            // Type                canShow   outdatable
    {
    }

    public override void Setup()
    {
        base.Setup();

        // Reset after base.Setup, so that a failed condition never keeps an earlier scheduling.
        WillSchedule = false;
        if (!WeeklyEventManager.Instance.IsFeatureAvailable)
            return;
          
        // Total is compared with null first because it is nullable.
        if (WeeklyEventManager.Instance.Me != null && WeeklyEventManager.Instance.Me.Total != null && WeeklyEventManager.Instance.Me.Total > 0
            && WeeklyEventManager.Instance.EventData.EventState != WeeklyEventData.EventStates.Inactive)
        {
            WillSchedule = true;
            AlertBody = LocalizationManager.Instance.Get("notification.WeeklyEventFinished");
            FireAfter = WeeklyEventManager.Instance.EventData.TimeToGetRewardNotification - ConfigAndDateLoader.Instance.NTPBasedDate;
        }
    }
}
