/*
 * Schedules a local alert for when the TimeBoxes MrBuff can be claimed. It schedules only if the
 * feature is available, a previous claim exists and some wait remains. Whenever MrBuff stops being
 * claimable, it reports the possible action as completed.
 */
using System;

public class NotificationClaimBuff : Notification
{
    public NotificationClaimBuff() :
        base(NotificationType.ClaimBuff, true, false)
    {
        TimeBoxes.Instance.MrBuffStateChanged += OnMrBuffStateChanged;
    }

    public override bool CanCompleteAction
    {
        get
        {
            return TimeBoxes.Instance.MrBuffReadyToClaim;
        }
    }

    public override void Setup()
    {
        WillSchedule = false;

        if (!TimeBoxes.Instance.IsFeatureAvailable || TimeBoxes.Instance.MrBuffLastClaim == null)
            return;

        TimeSpan timeUntilAlert = TimeBoxes.Instance.TimeUntilClaimBuff;
        // A zero wait leaves WillSchedule false, so no alert is queued.
        if (timeUntilAlert.Ticks == 0)
            return;

        WillSchedule = true;
        FireAfter = timeUntilAlert;
        AlertBody = LocalizationManager.Instance.Get("notification.buffReady");
    }

    /// <summary>
    /// Reacts only when the buff state changes to not claimable.
    /// </summary>
    private void OnMrBuffStateChanged()
    {
        if (!TimeBoxes.Instance.MrBuffReadyToClaim)
            RaisePossibleActionCompleted();
    }
}
