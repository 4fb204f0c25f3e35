/*
 * Tracks which creatures the player has discovered and killed, accumulates real play time, and
 * lays out the pages of a creature book. Init subscribes to battle, resume and save-loaded events.
 * CleanupBeforeOnLoad must run before OnLoad, because OnLoad adds to the collections it creates.
 * OnLoad seeds foundUnits with every eligible creature, and TryRegisterUnit later flips entries to
 * unlocked and flags them as not visited. GetAllPages builds a page list from foundUnits in
 * presentation order, and the navigation methods move through it two pages (one spread) at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SaveGame;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Utilities;

/// <summary>
/// As an IComparer, the manager supplies the sort order for its own sorted lists:
/// PresentationOrderId first, then the enum value.
/// </summary>
public class ZombiepediaManager : ISaveable, IComparer<CreatureTemplate.CreatureType>
{
    private const string ManagerPrefix = "ZombiepediaManager.";
    private const string UnitsInBookKey = ManagerPrefix + "UnitsInBookJson";
    private const string LastPageKey = ManagerPrefix + "LastPage";
    private const string KilledUnitsKey = ManagerPrefix + "KilledUnitsJson";
    private const string TimeSurvivedKey = ManagerPrefix + "TimeSurvived";
    private const string NotVisitedUnitsKey = ManagerPrefix + "NotVisitedUnitsJson";

    /// <summary>
    /// Key is each eligible creature and value is whether it has been unlocked. After OnLoad every
    /// eligible creature is present, which TryRegisterUnit relies on.
    /// </summary>
    private SortedList<CreatureTemplate.CreatureType, bool> foundUnits;
    /// <summary>
    /// Per-type kill counts. OnLoad replaces the list created in CleanupBeforeOnLoad with one
    /// ordered by the enum's default comparison.
    /// </summary>
    private SortedList<CreatureTemplate.CreatureType, int> killedUnits;
    private HashSet<CreatureTemplate.CreatureType> notVisitedUnits;
    private Dictionary<CreatureTemplate.CreatureType, ZombiepediaPageContent.ContentType> specialContents;
    private int lastPage;
    /// <summary>
    /// The Time.realtimeSinceStartup value at the last update or reset, used as the baseline for
    /// adding elapsed time to timeSurvived.
    /// </summary>
    private float lastRealTimeSinceStartup;
    private TimeSpan timeSurvived;

    public event Action NotVisitedUnitsChanged = delegate () { };

    public ZombiepediaManager()
    {

    }

    public static ZombiepediaManager Instance
    {
        get { return instance; }
    }

    public bool Available
    {
        // True once OnLoad has seeded any eligible creature, even if none is unlocked yet.
        get { return (foundUnits.Count > 0); }
    }

    public int UnitsUnlockedCount
    {
        get
        {
            return foundUnits.Count(c => c.Value);
        }
    }

    public int UnitsTotalCount
    {
        get { return foundUnits.Count; }
    }

    public int UnitsKilled
    {
        get
        {
            return killedUnits.Sum(c => c.Value);
        }
    }

    public HashSet<CreatureTemplate.CreatureType> NotVisitedUnits
    {
        get { return notVisitedUnits; }
    }

    public bool HaveNotVisitedUnits
    {
        get { return NotVisitedUnits.Count > 0; }
    }

    public int LastPage
    {
        get { return lastPage; }
    }

    /// <summary>
    /// Reading this property also adds the real time elapsed since the last read or reset, so every
    /// read changes the stored value.
    /// </summary>
    public TimeSpan TimeSurvived
    {
        get
        {
            UpdateTimeSurvived();
            return timeSurvived;
        }
        private set
        {
            timeSurvived = value;
        }
    }

    public Dictionary<CreatureTemplate.CreatureType, ZombiepediaPageContent.ContentType> SpecialContents
    {
        get
        {
            // Built lazily on first use and then reused. Boss creatures map to BossPage; every
            // other creature keeps the default page type in GetAllPages.
            if (specialContents == null)
            {
                specialContents = new Dictionary<CreatureTemplate.CreatureType, ZombiepediaPageContent.ContentType>();
                foreach (var item in CreatureTemplate.AllUnitIds)
                {
                    if (UnitsManager.IsBoss(item))
                    {
                        specialContents.Add(item, ZombiepediaPageContent.ContentType.BossPage);
                    }
                }

            }
            return specialContents;
        }
    }
    public static bool IsZombiepediaUnit(CreatureTemplate.CreatureType unitId)
    {
        // When creature data is loaded, a creature with PresentationOrderId 0 is excluded.
        // Otherwise the type rules below decide: zombies other than z_base, and bandits, qualify.
        if (UnitsManager.Instance != null && UnitsManager.Instance.Creatures != null)
        {
            var creature = UnitsManager.Instance.GetCreature(unitId);
            if (creature != null && creature.PresentationOrderId == 0)
            {
                return false;
            }
        }

        if (UnitsManager.IsZombie(unitId) && unitId != CreatureTemplate.CreatureType.z_base)
        {
            return true;
        }

        if (UnitsManager.IsBandit(unitId))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Nothing here unsubscribes these handlers, so calling Init more than once would register
    /// duplicate handlers.
    /// </summary>
    public void Init()
    {
        Events.Instance.AppearedOnBattlefield += OnAppearedOnBattleField;
        Events.Instance.UnitKilled += OnUnitKilled;

        Game.Instance.ApplicationResumed += ResetSurviveTimer;

        SaveGame.SaveGameService.Instance.LoadedMultiple += OnSaveLoaded;
    }

    public void CleanupBeforeOnLoad()
    {
        // Passing this as the comparer orders both lists by presentation order.
        foundUnits = new SortedList<CreatureTemplate.CreatureType, bool>(this);
        killedUnits = new SortedList<CreatureTemplate.CreatureType, int>(this);
        notVisitedUnits = new HashSet<CreatureTemplate.CreatureType>();
    }

    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        // Save unlocked units
        saverServer.SaveItem(UnitsInBookKey, JArray.FromObject(
            foundUnits
                .Where(c => c.Value)
                .Select(c => c.Key.ToString())));

        // Save last page
        saverServer.SaveItem(LastPageKey, lastPage);

        // Save kills counters
        saverServer.SaveItem(KilledUnitsKey, JObject.FromObject(killedUnits));

        // Save time survived
        saverLocal.SaveItem(TimeSurvivedKey, TimeSurvived);

        // Save not visited units
        saverServer.SaveItem(NotVisitedUnitsKey, JArray.FromObject(
            notVisitedUnits.Select(c => c.ToString())));
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        // Makes the generic list type available to the JSON library before the loads below use it.
        AotHelper.EnsureList<CreatureTemplate.CreatureType>();

        // Load unlocked units
        var unitsInBook = loaderServer.LoadItem(UnitsInBookKey, new JArray());
        var unlockedUnits = ConvertJArrayToHashSet(unitsInBook);
        // Creatures saved as unlocked get true and the other eligible ones get false. Saved names
        // that fail to parse or are no longer eligible are dropped.
        foreach (var item in CreatureTemplate.AllUnitIds)
        {
            if (IsZombiepediaUnit(item))
            {
                foundUnits.Add(item, unlockedUnits.Contains(item));
            }
        }

        // Load not visited units
        var notVisitedUnitsJArray = loaderServer.LoadItem(NotVisitedUnitsKey, new JArray());
        notVisitedUnits = ConvertJArrayToHashSet(notVisitedUnitsJArray);
        // Removes saved entries for creatures that no longer qualify, so only creatures that have
        // pages can stay flagged as new.
        notVisitedUnits = new HashSet<CreatureTemplate.CreatureType>(notVisitedUnits.Where(ZombiepediaManager.IsZombiepediaUnit));

        // Load last page
        lastPage = loaderServer.LoadItem(LastPageKey, 0);

        // Load kills counters
        var killedUnitsObject = loaderServer.LoadItem(KilledUnitsKey, new JObject());
        killedUnits = ConvertJObjectToSortedList(killedUnitsObject);

        // Load time survived
        TimeSpan time;
        // The locally saved time is preferred. The server copy is used only when no local value is
        // present.
        if (loaderLocal.LoadItem(TimeSurvivedKey, out time, TimeSpan.Zero))
        {
            TimeSurvived = time;
        }
        else
        {
            TimeSurvived = loaderServer.LoadItem(TimeSurvivedKey, TimeSpan.Zero);
        }

        // Restarts the baseline so the real time that passed before loading is not added to the
        // loaded total.
        ResetSurviveTimer();
    }

    private static HashSet<CreatureTemplate.CreatureType> ConvertJArrayToHashSet(JArray array)
    {
        var resHashSet = new HashSet<CreatureTemplate.CreatureType>();
        foreach (JToken item in array)
        {
            CreatureTemplate.CreatureType parsedItem;
            // Entries that do not parse to a creature type are skipped without error.
            if (CreatureTemplate.ParseUnit((string)item, out parsedItem))
            {
                resHashSet.Add(parsedItem);
            }
        }

        return resHashSet;
    }

    private static SortedList<CreatureTemplate.CreatureType, int> ConvertJObjectToSortedList(JObject obj)
    {
        var resSortedList = new SortedList<CreatureTemplate.CreatureType, int>();
        foreach (var item in obj)
        {
            var key = item.Key;
            // The int cast throws if a saved value is not numeric.
            var value = (int)item.Value;
            CreatureTemplate.CreatureType parsedKey;
            if (CreatureTemplate.ParseUnit(key, out parsedKey))
            {
                resSortedList.Add(parsedKey, value);
            }
        }

        return resSortedList;
    }

    private void OnSaveLoaded()
    {
        CheckForPlayingBeforeZombiepediaFeatureAdded();
    }

    /// <summary>
    /// When no creature is unlocked but at least one star has been earned, this unlocks every
    /// creature that appears in the start, main or final wave of any mission the player has
    /// attempted.
    /// </summary>
    private void CheckForPlayingBeforeZombiepediaFeatureAdded()
    {
        bool unitsObtained = foundUnits.Any(c => c.Value);
        if (unitsObtained)
        {
            return;
        }

        int missions = MissionsStorage.Instance.GetTotalEarnedStars();
        if (missions < 1)
        {
            return;
        }

        foreach (var item in MissionsStorage.Instance.Missions)
        {
            var missionIndex = item.Key;
            var missionInfo = item.Value;
            var data = MissionsStorage.Instance.GetMissionData(missionIndex);
            if (data.Attempts < 1)
            {
                continue;
            }

            var waveStart = Spawner.ParseDeckFromString(missionInfo.ZombieStartWave);
            var waveMain = Spawner.ParseDeckFromString(missionInfo.ZombieMainWave);
            var waveFinal = Spawner.ParseDeckFromString(missionInfo.ZombieFinalWave);
            var allDeckItems = waveStart.Concat(waveMain).Concat(waveFinal).ToList();
            foreach (var deckItem in allDeckItems)
            {
                if (deckItem.Type != DeckItem.ItemType.Creature)
                {
                    continue;
                }

                TryRegisterUnit(deckItem.CreatureType);
            }
        }
    }

    private void UpdateTimeSurvived()
    {
        float realTimeSinceStartup = Time.realtimeSinceStartup;
        // Example: a baseline of 100 s and a current reading of 130 s add 30 seconds, and the
        // baseline moves to 130 s.
        var elapsedRealtimeSinceLastCheck = realTimeSinceStartup - lastRealTimeSinceStartup;
        var timeSpanElapsedRealtimeSinceLastCheck = TimeSpan.FromSeconds(elapsedRealtimeSinceLastCheck);
        timeSurvived += timeSpanElapsedRealtimeSinceLastCheck;
        lastRealTimeSinceStartup = realTimeSinceStartup;
    }

    private void ResetSurviveTimer()
    {
        // Moves the baseline to now, so the interval before the reset is never added.
        lastRealTimeSinceStartup = Time.realtimeSinceStartup;
    }

    public void UnlockAllZombies()
    {
        // Goes through every enum value; TryRegisterUnit ignores the ones that are not eligible.
        foreach (CreatureTemplate.CreatureType item in Enum.GetValues(typeof(CreatureTemplate.CreatureType)))
        {
            TryRegisterUnit(item);
        }
    }

    private void TryRegisterUnit(CreatureTemplate.CreatureType unitId)
    {
        if (!IsZombiepediaUnit(unitId))
        {
            return;
        }

        // Throws if registration happens before OnLoad has seeded foundUnits, or for a creature
        // missing from the seeded list.
        if (!foundUnits.ContainsKey(unitId))
        {
            throw new InvalidOperationException("Zombiepedia: all units should be already at dictionary, unit: " + unitId);
        }

        if (foundUnits[unitId])
        {
            return;
        }

        // The change event and the battle notification fire before foundUnits is set to true, so
        // handlers still see the unit as locked.
        notVisitedUnits.Add(unitId);
        NotVisitedUnitsChanged.Invoke();
        BattleNotification(unitId);

        foundUnits[unitId] = true;
    }

    private void BattleNotification(CreatureTemplate.CreatureType unitId)
    {
        // With no GameController instance, the unit is recorded without a battle notification.
        if (GameController.Instance == null)
        {
            return;
        }

        GameController.Instance.NewUnitBattleButton.AddUnitToPresent(unitId);
    }

    private void OnAppearedOnBattleField(CommonBehaviour behaviour)
    {
        TryRegisterUnit(behaviour.CreatureType);
    }

    public int GetKills(CreatureTemplate.CreatureType type)
    {
        // Returns -1 for creatures without a book page, and 0 for eligible creatures that have no
        // kills yet.
        if (!IsZombiepediaUnit(type))
        {
            return -1;
        }

        int value;
        killedUnits.TryGetValue(type, out value);
        return value;
    }

    private void OnUnitKilled(CommonUnitBehaviour unit)
    {
        if (unit != null && IsZombiepediaUnit(unit.CreatureType))
        {
            int value;
            // On the first kill TryGetValue leaves value at 0, so the count becomes 1.
            killedUnits.TryGetValue(unit.CreatureType, out value);
            killedUnits[unit.CreatureType] = value + 1;
        }
    }

    public bool FirstPageReached()
    {
        return lastPage <= 0;
    }

    /// <summary>
    /// Looks past the current spread (lastPage and lastPage+1) for a page that is neither Unknown
    /// nor Common. Each flag below is true when the page is NOT that type. Example: with lastPage
    /// 4, the scan starts at index 6, and it returns true if nothing from there on is a real page.
    /// </summary>
    public bool LastPageReached()
    {
        var allPages = GetAllPages();

        for (int i = lastPage + 2; i < allPages.Count; i++)
        {
            var checkedPage = allPages[i];
            bool unknown = (checkedPage.ContentType != ZombiepediaPageContent.ContentType.Unknown);
            bool common = (checkedPage.ContentType != ZombiepediaPageContent.ContentType.Common);
            if (unknown && common)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Steps one spread in either direction unless already at the end, then clears the new flag on
    /// both pages now shown.
    /// </summary>
    public void ChangePage(bool forward)
    {
        if (forward && LastPageReached())
        {
            return;
        }

        if (!forward && FirstPageReached())
        {
            return;
        }

        if (forward)
        {
            lastPage += 2;
        }
        else
        {
            lastPage -= 2;
        }

        MarkCurrentPagesAsVisited();
    }

    public void MarkUnitAsVisited(CreatureTemplate.CreatureType creature)
    {
        if (notVisitedUnits.Contains(creature))
        {
            notVisitedUnits.Remove(creature);
            NotVisitedUnitsChanged.Invoke();
        }
    }

    private void MarkPageAsVisited(int page)
    {
        var allPages = GetAllPages();
        // Indexes outside the page list are ignored, so marking lastPage+1 past the end is
        // harmless.
        if (page < 0 || page >= allPages.Count)
        {
            return;
        }

        var pageInfo = allPages[page];

        if (notVisitedUnits.Contains(pageInfo.UnitType))
        {
            notVisitedUnits.Remove(pageInfo.UnitType);
            NotVisitedUnitsChanged.Invoke();
        }
    }

    /// <summary>
    /// Index 0 is the cover, followed by one page per creature in sorted order: Unit or BossPage if
    /// found, Unknown otherwise. unknownPagesCount ends one past the last found creature. The back
    /// cover and a blank Common page are inserted there, so locked creatures after it fall behind
    /// the back cover. Example: [A found, B found, C locked, D locked] gives cover, A, B, LastPage,
    /// blank, C, D. If nothing is found, the insert happens at index 1. If the last creature is
    /// found, both pages are appended.
    /// </summary>
    public List<ZombiepediaInitInfo> GetAllPages()
    {
        var res = new List<ZombiepediaInitInfo>();
        res.Add(new ZombiepediaInitInfo
        {
            ContentType = ZombiepediaPageContent.ContentType.FirstPage,
            PageNumber = 0
        });

        int number = 1;
        int unknownPagesCount = 0;
        foreach (var item in foundUnits)
        {
            var pageContent = new ZombiepediaInitInfo();
            var unitType = item.Key;
            var unitFound = item.Value;
            pageContent.UnitType = unitType;
            pageContent.ContentType = ZombiepediaPageContent.ContentType.Common;
            if (unitFound)
            {
                if (SpecialContents.ContainsKey(pageContent.UnitType))
                {
                    pageContent.ContentType = SpecialContents[pageContent.UnitType];
                }
                else
                {
                    pageContent.ContentType = ZombiepediaPageContent.ContentType.Unit;
                }
                unknownPagesCount = number;
            }
            else
            {
                pageContent.ContentType = ZombiepediaPageContent.ContentType.Unknown;
            }

            pageContent.PageNumber = number;
            res.Add(pageContent);
            ++number;
        }

        ++unknownPagesCount;
        var lastPageInfo = new ZombiepediaInitInfo();
        lastPageInfo.ContentType = ZombiepediaPageContent.ContentType.LastPage;

        var extraPageInfo = new ZombiepediaInitInfo();
        extraPageInfo.ContentType = ZombiepediaPageContent.ContentType.Common;
        extraPageInfo.PageNumber = unknownPagesCount + 1;

        // This is true only when the last sorted creature is found, so the index equals the list
        // length and Insert could not be used past the end.
        if (unknownPagesCount >= res.Count)
        {
            res.Add(lastPageInfo);
            res.Add(extraPageInfo);
            return res;
        }

        res.Insert(unknownPagesCount, lastPageInfo);
        res.Insert(unknownPagesCount + 1, extraPageInfo);
        return res;
    }

    public void MarkCurrentPagesAsVisited()
    {
        MarkPageAsVisited(lastPage);
        MarkPageAsVisited(lastPage + 1);
    }

    /// <summary>
    /// Returns the first page index showing a not-visited creature, rounded down to an even index
    /// so it is the left page of its spread. For example, index 5 gives 4. Returns -1 when there is
    /// none.
    /// </summary>
    public int GetNewUnitPage()
    {
        if (notVisitedUnits.Count < 1)
        {
            return -1;
        }

        var allPages = GetAllPages();
        for (int i = 0; i < allPages.Count; ++i)
        {
            var pageContent = allPages[i];
            if (notVisitedUnits.Contains(pageContent.UnitType))
            {
                int res = i;
                if (res % 2 != 0)
                {
                    --res;
                }

                return res;
            }
        }

        return -1;
    }

    public void NavigateToNewUnit()
    {
        var pageWithNewUnit = GetNewUnitPage();
        if (pageWithNewUnit >= 0)
        {
            lastPage = pageWithNewUnit;
        }
    }

    /// <summary>
    /// Takes the page as given, with no range or parity check. CreaturesAtPages resets values past
    /// the end to 0.
    /// </summary>
    public void NavigateToPage(int page)
    {
        lastPage = page;
    }

    public ZombiepediaInitInfo[] CreaturesAtPages()
    {
        var allPages = GetAllPages();

        if (lastPage >= allPages.Count)
        {
            Debug.LogErrorFormat("Detected that last page {0} >= infos.count {1}", lastPage, allPages.Count);
            lastPage = 0;
        }

        ZombiepediaMenu.PageSideType currentSide = ZombiepediaMenu.PageSideType.Left;
        // Six slots cover the previous, current and next spreads (lastPage-2 to lastPage+3). Slots
        // outside the list become blank Common pages, and sides alternate starting from Left.
        var result = new ZombiepediaInitInfo[6];
        for (int i = 0; i < result.Length; ++i)
        {
            int pageNumber = lastPage - 2 + i;
            if (pageNumber < 0 || pageNumber >= allPages.Count)
            {
                result[i] = new ZombiepediaInitInfo
                {
                    ContentType = ZombiepediaPageContent.ContentType.Common
                };
            }
            else
            {
                result[i] = allPages[pageNumber];
            }
            result[i].PageSide = currentSide;
            currentSide = (currentSide == ZombiepediaMenu.PageSideType.Left) ? ZombiepediaMenu.PageSideType.Right : ZombiepediaMenu.PageSideType.Left;
        }
        return result;
    }

    public int Compare(CreatureTemplate.CreatureType x, CreatureTemplate.CreatureType y)
    {
        // GetCreature's result is used directly, so both types must have creature data whenever
        // the sorted lists compare keys.
        var xId = UnitsManager.Instance.GetCreature(x).PresentationOrderId;
        var yId = UnitsManager.Instance.GetCreature(y).PresentationOrderId;
        if (xId != yId)
        {
            return xId.CompareTo(yId);

        }

        return x.CompareTo(y);
    }

    private static ZombiepediaManager instance = new ZombiepediaManager();
}
