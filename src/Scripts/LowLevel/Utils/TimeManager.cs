using System;
using SaveGame;
using UnityEngine;

/// <summary>
/// Instance can be replaced by TimeManagerDebug, so callers should reach it only through
/// ITimeManager.
/// </summary>
internal class TimeManager : TimeManager.ITimeManager
{
    public interface ITimeManager : ISaveable
    {
        DateTime LocalDate { get; }
        TimeSpan GetTimeRemainingUntil(DateTime futureLocalDate);
    }

    private DateTime localDate;

    public TimeManager()
    {
    }

    public static ITimeManager Instance
    {
        get { return instance; }
    }

    private static ITimeManager instance = new TimeManager();

    /// <summary>
    /// The swap is permanent for the session. The debug instance persists nothing and has no loaded
    /// check.
    /// </summary>
    public static void ActivateDebug()
    {
        if (Instance is TimeManagerDebug)
            return;
        instance = new TimeManagerDebug();
    }

    private bool isLoaded;

    // This is proper now and NTP based date. It can be stopped if device time is changed back.
    // Always increases as NTP is always increasing
    public DateTime LocalDate
    {
        get
        {
            // Reading the date before OnLoad throws.
            if (!isLoaded)
                throw new InvalidOperationException("TimeManager is not loaded");
            UpdateLocalDate();
            return localDate;
        }
    }

    //The variant that is based on time change and that can be less then SavedLocalDate (that is a maximum known date).
    private DateTime CalculatedLocalDate
    {
        get { return UpdateLocalDate(); }
    }

    /// <summary>
    /// Counts whole days from the start of DateTime, ignoring the time of day. For example, 2
    /// January of year 1 gives 1.
    /// </summary>
    public static int DayIndexByDate(DateTime dateTime)
    {
        return (dateTime.Date - DateTime.MinValue.Date).Days;
    }

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        saverServer.SaveItem("TimeManager.LocalDate", localDate);
    }

    void ISaveable.CleanupBeforeOnLoad()
    {
    }

    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        // With no saved date, this seeds from the NTP date plus the time zone offset.
        if (!loaderServer.LoadItem("TimeManager.LocalDate", out localDate, DateTime.MinValue))
        {
            localDate = UpdateLocalDate();
        }

        isLoaded = true;
    }

    /// <summary>
    /// localDate only moves forward, keeping the highest value seen. The returned value is the
    /// current reading, which can be lower.
    /// </summary>
    private DateTime UpdateLocalDate()
    {
        var ntpBasedDate = ConfigAndDateLoader.Instance.NTPBasedDate;
        DateTime localNow = ntpBasedDate + TimeUtils.TimezoneOffset;
        if (localNow > localDate)
        {
            localDate = localNow;
        }
        return localNow;
    }

    public TimeSpan GetTimeRemainingUntil(DateTime futureLocalDate)
    {
        DateTime localNow = UpdateLocalDate();
        TimeSpan nextChangeOfMessages = futureLocalDate - localNow;
        // A target already in the past yields zero, never a negative span.
        if (nextChangeOfMessages.Ticks < 0)
        {
            nextChangeOfMessages = TimeSpan.Zero;
        }

        return nextChangeOfMessages;
    }
}
