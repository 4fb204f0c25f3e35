using System;
using SaveGame;
using UnityEngine;

/// <summary>
/// Nothing is loaded or saved, so localDate starts at MinValue each session.
/// </summary>
public class TimeManagerDebug : TimeManager.ITimeManager
{
    private DateTime localDate;

    public TimeManagerDebug()
    {
    }

    // This is proper now and NTP based date. It can be stopped if device time is changed back.
    // Always increases as NTP is always increasing
    public DateTime LocalDate
    {
        get
        {
            UpdateLocalDate();
            return localDate;
        }
    }

    //The variant that is based on time change and that can be less then SavedLocalDate (that is a maximum known date).
    private DateTime CalculatedLocalDate
    {
        get { return UpdateLocalDate(); }
    }

    public TimeSpan GetTimeRemainingUntil(DateTime futureLocalDate)
    {
        DateTime localNow = UpdateLocalDate();
        TimeSpan nextChangeOfMessages = futureLocalDate - localNow;
        if (nextChangeOfMessages.Ticks < 0)
            nextChangeOfMessages = TimeSpan.Zero;

        return nextChangeOfMessages;
    }

    public void CleanupBeforeOnLoad()
    {
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
    }

    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
    }

    private DateTime UpdateLocalDate()
    {
        var ntpBasedDate = ConfigAndDateLoader.Instance.NTPBasedDate;
        var debugLocalTimeOffset = Settings.Instance.LocalSave.DebugLocalTimeOffset;
        var debugTimeZoneOffset = Settings.Instance.LocalSave.DebugTimeZoneOffset;
        // Both debug offsets come from local settings and shift the NTP date.
        DateTime localNow = ntpBasedDate + debugLocalTimeOffset + debugTimeZoneOffset;
        // As in TimeManager, localDate never moves backwards, while the returned reading can.
        if (localNow > localDate)
        {
            localDate = localNow;
        }
        return localNow;
    }
}
