/*
 * Works out when the current PVP league and season end, and tells listeners when the time left
 * changes, when a league ends, and when the "league ended" mark should show. Init hooks it to
 * ConfigAndDateLoader: the first loaded date sets the schedule, and each NTP date after that
 * updates the timer and moves the schedule on once the league's end is reached. Separately, it
 * remembers the end of the league the player last saw, which it saves locally through ISaveable.
 */
using System;
using SaveGame;

/// <summary>
/// PVP leagues in time: each league lasts PVPRewards.LeagueDuration from a fixed starting point, a season is PVPRewards.LeaguesPerSeason leagues.
/// </summary>
public class PVPScheduler : ISaveable
{
    private const string SeenLeagueEndsAtKey = "PVPScheduler.SeenLeagueEndsAt";

    /// <summary>
    /// League and season boundaries are whole multiples of the league duration counted from this
    /// point.
    /// </summary>
    private static readonly DateTime StartingTimePoint = new DateTime(2018, 1, 1, 1, 0, 0);

    /// <summary>
    /// The single instance; Init must be called on it before the schedule or any events work.
    /// </summary>
    private static PVPScheduler instance = new PVPScheduler();

    /// <summary>
    /// MinValue means the player has never marked a league as seen, and then no notification is
    /// shown.
    /// </summary>
    private DateTime seenLeagueEndsAt = DateTime.MinValue;

    public event Action<TimeSpan> TimerChanged = a => { };
    public event Action LeagueEnded = () => { };
    public event Action NeedShowNotificationChanged = () => { };

    private PVPScheduler()
    {
        // Both stay MinValue until the first loaded date, and OnNTPDateChanged ignores ticks until
        // then.
        LeagueEndsAt = DateTime.MinValue;
        SeasonEndsAt = DateTime.MinValue;
    }

    public static PVPScheduler Instance
    {
        get { return instance; }
    }

    public DateTime LeagueEndsAt { get; private set; }

    public DateTime SeasonEndsAt { get; private set; }

    /// <summary>
    /// The league that the player saw last in the PVP menu has ended.
    /// </summary>
    public bool NeedShowNotification
    {
        // True once a newer league has started since the one marked seen.
        get { return seenLeagueEndsAt != DateTime.MinValue && seenLeagueEndsAt < LeagueEndsAt; }
    }

    public void Init()
    {
        ConfigAndDateLoader.Instance.Loaded += OnDateLoaded;
        ConfigAndDateLoader.Instance.NTPDateChanged += OnNTPDateChanged;
    }

    public void MarkLeagueSeen()
    {
        // Marking the same league again raises nothing.
        if (seenLeagueEndsAt == LeagueEndsAt)
        {
            return;
        }

        seenLeagueEndsAt = LeagueEndsAt;
        NeedShowNotificationChanged();
    }

    private void OnDateLoaded()
    {
        UpdateSchedule(ConfigAndDateLoader.Instance.NTPBasedDate);
        NeedShowNotificationChanged();
    }

    private void OnNTPDateChanged(DateTime currentDateTime)
    {
        if (LeagueEndsAt == DateTime.MinValue)
        {
            return;
        }

        // The time left reaches zero or below on the tick that ends the league; the schedule is
        // then moved to the next league.
        TimerChanged(LeagueEndsAt - currentDateTime);
        if (currentDateTime >= LeagueEndsAt)
        {
            UpdateSchedule(currentDateTime);
            LeagueEnded();
            NeedShowNotificationChanged();
        }
    }

    private void UpdateSchedule(DateTime now)
    {
        var duration = PVPRewards.Instance.LeagueDuration;
        // Example: with a 7-day league and now 10 days after the start, leagueIndex is 1 and
        // LeagueEndsAt is start + 14 days; with 4 leagues per season, seasonIndex is 0 and
        // SeasonEndsAt is start + 28 days.
        long leagueIndex = (now - StartingTimePoint).Ticks / duration.Ticks;
        long seasonIndex = leagueIndex / PVPRewards.Instance.LeaguesPerSeason;
        LeagueEndsAt = StartingTimePoint + TimeSpan.FromTicks(duration.Ticks * (leagueIndex + 1));
        SeasonEndsAt = StartingTimePoint + TimeSpan.FromTicks(duration.Ticks * PVPRewards.Instance.LeaguesPerSeason * (seasonIndex + 1));
    }

    #region ISaveable implementation

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        // Only the local saver is written; nothing goes to the server saver.
        saverLocal.SaveItem(SeenLeagueEndsAtKey, seenLeagueEndsAt);
    }

    void ISaveable.CleanupBeforeOnLoad()
    {
        seenLeagueEndsAt = DateTime.MinValue;
    }

    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        loaderLocal.LoadItem(SeenLeagueEndsAtKey, out seenLeagueEndsAt, DateTime.MinValue);
        // Raised so listeners re-read NeedShowNotification with the loaded value.
        NeedShowNotificationChanged();
    }

    #endregion ISaveable implementation
}
