/*
 * Debug overlay that refreshes every frame with the TimeBoxes active day id (NULL when it has
 * none), the day state, and the time from StartOpenDate to Now.
 */
using System;
using UnityEngine;

public class DebugMenuTimeBoxes : MonoBehaviour
{
    [SerializeField]
    private TextV2 labelActiveDayID;
    [SerializeField]
    private TextV2 labelActiveDayState;
    [SerializeField]
    private TextV2 labelTimeLeft;

    private void Update()
    {
        Refresh();
    }

    public void Refresh()
    {
        var dayID = "NULL";
        if (TimeBoxes.Instance.ActiveDayID.HasValue)
        {
            dayID = TimeBoxes.Instance.ActiveDayID.ToString();
        }

        labelActiveDayID.text = dayID;
        labelActiveDayState.text = TimeBoxes.Instance.ActiveDayState.ToString();

        var left = TimeSpan.Zero;
        if (TimeBoxes.Instance.StartOpenDate.HasValue)
        {
            left = TimeBoxes.Instance.Now - TimeBoxes.Instance.StartOpenDate.Value;
        }
        // Only the Hours, Minutes and Seconds parts are printed, so 1 day 2 hours shows as
        // 02:00:00; with no start date it shows 00:00:00.
        labelTimeLeft.text = string.Format("{0:D2}:{1:D2}:{2:D2}", left.Hours, left.Minutes, left.Seconds);
    }
}
