/*
 * Schedules a local notification for when a time box becomes claimable, and reports the action as
 * completed when claiming stops being possible.
 */
using System;

public class NotificationClaimTimeBox : Notification
{
    public NotificationClaimTimeBox() :
        base(NotificationType.ClaimTimeBox, true, false)        // Type                    canShow   outdatable
    {
        TimeBoxes.Instance.CanClaimStateChanged += OnCanClaimStateChanged;
    }

    public override bool CanCompleteAction => TimeBoxes.Instance.CanClaim;

    public override void Setup()
    {
        WillSchedule = false;

        if (!TimeBoxes.Instance.IsFeatureAvailable)
        {
            return;
        }

        TimeSpan diff = TimeBoxes.Instance.TimeUntilClaim;

        // A wait of exactly zero ticks schedules nothing, leaving WillSchedule false from above.
        if (diff.Ticks == 0)
        {
            return;
        }

        WillSchedule = true;
        FireAfter = diff;
        AlertBody = LocalizationManager.Instance.Get("notification.claimTimeBox");
    }

    private void OnCanClaimStateChanged(bool canClaim)
    {
        // Only a change to not claimable raises completion; becoming claimable does nothing here.
        if (!canClaim)
        {
            RaisePossibleActionCompleted();
        }
    }
}
