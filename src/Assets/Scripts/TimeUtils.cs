/*
 * Formats durations and timers with localized unit suffixes, and converts between DateTime, Unix
 * seconds and invariant TimeSpan text. UpdateTranslations caches the suffixes in static fields and
 * reloads them only when the current language changes. GetDurationText walks days, hours, minutes
 * and seconds through the Append helpers. Each helper takes the whole units off the duration and
 * passes the rest on. All output goes through one shared StringBuilder, which every public
 * formatter clears before use.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading;

public static class TimeUtils
{
    private static string shortDay;
    private static string shortHour;
    private static string shortMinute;
    private static string shortSecond;
    /// <summary>
    /// None makes the first UpdateTranslations call load the suffixes, unless the current language
    /// is also None.
    /// </summary>
    private static LocalizationManager.Language lastLanguage = LocalizationManager.Language.None;

    private static StringBuilder builder = new StringBuilder();

    public static TimeSpan TimezoneOffset
    {
        get
        {
            // Local time minus UTC time, taken from two separate clock reads; a zone three hours
            // ahead gives +03:00.
            return (DateTime.Now - DateTime.UtcNow);
        }
    }

    private static void UpdateTranslations()
    {
        if (LocalizationManager.Instance.CurrentLanguage != lastLanguage)
        {
            lastLanguage = LocalizationManager.Instance.CurrentLanguage;
            shortDay = LocalizationManager.Instance.Get("date.day");
            shortHour = LocalizationManager.Instance.Get("date.hour");
            shortMinute = LocalizationManager.Instance.Get("date.minute");
            shortSecond = LocalizationManager.Instance.Get("date.second");
        }
    }

    /// <summary>
    /// Shows at most componentsCount units, largest first, and counts above 2 throw. A leading unit
    /// below 1 is skipped without using a slot. After the first unit is shown, every later slot is
    /// used even when its unit is zero and prints nothing.
    /// </summary>
    public static string GetDurationText(TimeSpan duration, int componentsCount = 2)
    {
        if (componentsCount > 2)
        {
            throw new InvalidOperationException("componentsCount > 2 is not implemented");
        }

        UpdateTranslations();

        builder.Length = 0;
        bool foundFirstComponent = false;
        if (componentsCount > 0)
        {
            // Take count 2, with suffixes written as d, h, m and s. 2h 30m 10s gives "2h 30m". 1d
            // 0h 5m gives "1d", because the zero hours use the second slot. 45s gives "45s",
            // because seconds always print.
            if (AppendDays(duration, foundFirstComponent, out duration) || foundFirstComponent)
            {
                foundFirstComponent = true;
                componentsCount--;
            }
        }
        if (componentsCount > 0)
        {
            if (AppendHours(duration, foundFirstComponent, out duration) || foundFirstComponent)
            {
                foundFirstComponent = true;
                componentsCount--;
            }
        }
        if (componentsCount > 0)
        {
            if (AppendMinutes(duration, foundFirstComponent, out duration) || foundFirstComponent)
            {
                foundFirstComponent = true;
                componentsCount--;
            }
        }
        if (componentsCount > 0)
        {
            // Seconds are appended whenever a slot remains, so a zero duration gives 0 plus the
            // seconds suffix.
            if (AppendSeconds(duration, foundFirstComponent, out duration) || foundFirstComponent)
            {
                foundFirstComponent = true;
                componentsCount--;
            }
        }

        return builder.ToString();
    }

    public static string GetFormatTimerTextHMS(TimeSpan remainingTime)
    {
        // TotalHours folds days into hours, so 1d 2h 3m 4s gives "26:03:04".
        return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)(remainingTime.TotalHours), remainingTime.Minutes, remainingTime.Seconds);
    }

    public static string GetFormatTimerTextMS(TimeSpan remainingTime)
    {
        // TotalMinutes folds hours into minutes, so 1h 5m 7s gives "65:07".
        return string.Format("{0:D2}:{1:D2}", (int)(remainingTime.TotalMinutes), remainingTime.Seconds);
    }

    public static string GetDurationTextTotalSeconds(TimeSpan duration)
    {
        UpdateTranslations();

        builder.Length = 0;
        // Total seconds are rounded, so 90.6 s gives 91 plus the seconds suffix.
        AppendSeconds((int)Math.Round(duration.TotalSeconds));

        return builder.ToString();
    }

    private static bool AppendDays(TimeSpan duration, bool foundFirstComponent, out TimeSpan reducedDuration)
    {
        if (duration.TotalDays >= 1)
        {
            if (foundFirstComponent)
                builder.Append(' ');

            // The whole-unit part is printed and subtracted; 2.5 days prints 2 and passes 12 hours
            // on.
            int totalDaysInt = (int)duration.TotalDays;
            AppendDays(totalDaysInt);

            reducedDuration = duration.Subtract(TimeSpan.FromDays(totalDaysInt));
            return true;
        }

        reducedDuration = duration;
        return false;
    }

    private static bool AppendHours(TimeSpan duration, bool foundFirstComponent, out TimeSpan reducedDuration)
    {
        if (duration.TotalHours >= 1)
        {
            if (foundFirstComponent)
                builder.Append(' ');

            int totalHoursInt = (int)duration.TotalHours;
            AppendHours(totalHoursInt);

            reducedDuration = duration.Subtract(TimeSpan.FromHours(totalHoursInt));
            return true;
        }

        reducedDuration = duration;
        return false;
    }

    private static bool AppendMinutes(TimeSpan duration, bool foundFirstComponent, out TimeSpan reducedDuration)
    {
        if (duration.TotalMinutes >= 1)
        {
            if (foundFirstComponent)
                builder.Append(' ');

            int totalMinutesInt = (int)duration.TotalMinutes;
            AppendMinutes(totalMinutesInt);

            reducedDuration = duration.Subtract(TimeSpan.FromMinutes(totalMinutesInt));
            return true;
        }

        reducedDuration = duration;
        return false;
    }

    private static bool AppendSeconds(TimeSpan duration, bool foundFirstComponent, out TimeSpan reducedDuration)
    {
        if (foundFirstComponent)
            builder.Append(' ');

        // Truncates, so 45.9 s prints 45.
        int totalSecondsInt = (int)duration.TotalSeconds;
        AppendSeconds(totalSecondsInt);

        reducedDuration = duration.Subtract(TimeSpan.FromSeconds(totalSecondsInt));
        return true;
    }

    private static void AppendDays(int days)
    {
        builder.Append(days);
        builder.Append(shortDay);
    }

    private static void AppendHours(int hours)
    {
        builder.Append(hours);
        builder.Append(shortHour);
    }

    private static void AppendMinutes(int minutes)
    {
        builder.Append(minutes);
        builder.Append(shortMinute);
    }

    private static void AppendSeconds(int seconds)
    {
        builder.Append(seconds);
        builder.Append(shortSecond);
    }

    public static int ConvertToUnixTimestamp(DateTime date)
    {
        // The epoch takes the date's own Kind, so the subtraction does no time-zone conversion.
        // The result is truncated to whole seconds.
        return (int)date.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, date.Kind)).TotalSeconds;
    }

    public static DateTime ConvertToDateTime(int unixTimestamp)
    {
        // The returned DateTime has Kind Utc.
        return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTimestamp);
    }

    public static TimeSpan ParseInvariant(string s)
    {
        var oldCulture = Thread.CurrentThread.CurrentCulture;
        // TimeSpan.Parse reads the current culture, so the invariant culture is set for this call
        // and the previous culture is restored afterwards.
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        var result = TimeSpan.Parse(s);
        Thread.CurrentThread.CurrentCulture = oldCulture;
        return result;
    }
}
