/*
 * Keeps the unlocked bus paints, the current one and a new-paint flag, shared through one static
 * instance. Rewards can reserve paints from the random pool in advance, and unlocking a pool paint
 * uses up one reservation, so reserved rewards never exceed what the pool can still give.
 * PaintsChanged can be suspended so that a batch of unlocks raises it only once, on resume. Only
 * the server saver and loader are used, and the reservation count is never saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SaveGame;

// The bus paints: which are unlocked, the one on the bus, and the paints that rewards may unlock at random
// (all but the start paint and the paints that come only with shop bundles).
public class PaintManager : ISaveable
{
    private const Paint StartPaint = Paint.yellow;
    private const string SavePrefix = "PaintManager.";

    public enum Paint
    {
        none,
        yellow,
        black,
        red,
        blue,
        green,
        circus,
        specops,
        heist,
    }

    private static readonly PaintManager instance = new PaintManager();

    /// <summary>
    /// The start paint is present from construction and after CleanupBeforeOnLoad, so it never
    /// needs an unlock.
    /// </summary>
    private HashSet<Paint> unlockedPaints = new HashSet<Paint> { StartPaint };
    private int reservedCount;
    private bool eventPaintsChangedIsSuspended;
    private bool eventPaintsChangedWillRaiseOnResume;

    private PaintManager()
    {
        Current = StartPaint;
    }

    public static PaintManager Instance
    {
        get { return instance; }
    }

    public event Action PaintsChanged = () => { };

    public Paint Current { get; set; }

    public bool HaveNewPaint { get; set; }

    public IEnumerable<Paint> UnlockedPaints
    {
        // Sorted by enum order, not by unlock order.
        get { return unlockedPaints.OrderBy(p => p); }
    }

    /// <summary>
    /// Computed anew on every call, so it also changes whenever the shop's bundles change.
    /// </summary>
    private IEnumerable<Paint> PaintsForRandomUnlock
    {
        get
        {
            return Enum.GetValues(typeof(Paint)).Cast<Paint>()
                .Where(p => p != Paint.none && !unlockedPaints.Contains(p) && !Shop.Instance.HaveShopBundleWithPaint(p));
        }
    }

    public static string SpriteName(Paint paint)
    {
        return "paint_" + paint;
    }

    public static bool ParsePaint(string s, out Paint paint)
    {
        // Matching ignores case, and IsDefined rejects numbers outside the enum, such as "42". A
        // string that parses to none, such as "none" or "0", is rejected too.
        return Enum.TryParse(s, true, out paint) && Enum.IsDefined(typeof(Paint), paint) && paint != Paint.none;
    }

    public bool IsPaintUnlocked(Paint paint)
    {
        return unlockedPaints.Contains(paint);
    }

    public void UnlockPaint(Paint paint, bool setAsCurrent, bool markAsNew)
    {
        // The pool is checked before Add, since the paint leaves the pool once unlocked. Example:
        // with 3 pool paints and 1 reservation, unlocking red leaves 0 reserved and 2 ready.
        if (PaintsForRandomUnlock.Contains(paint) && reservedCount > 0)
        {
            reservedCount--;
        }

        // Unlocking an already unlocked paint changes nothing in the set but still raises
        // PaintsChanged.
        unlockedPaints.Add(paint);
        if (setAsCurrent)
        {
            Current = paint;
        }
        if (markAsNew)
        {
            HaveNewPaint = true;
        }

        RaisePaintsChanged();
    }

    public int GetRandomPaintsCountReadyToUnlock()
    {
        // Pool size minus reservations: 4 pool paints with 1 reserved give 3.
        return PaintsForRandomUnlock.Count() - reservedCount;
    }

    public Paint GetRandomPaintForUnlock(DropManager.RandomSeed seed, List<Paint> exclude)
    {
        // A null exclude list excludes nothing.
        var paints = PaintsForRandomUnlock.Where(p => exclude == null || !exclude.Contains(p)).ToList();
        // Every candidate gets weight 1, so the seed chooses among them uniformly.
        return DropManager.Instance.GenerateBySeed(paints.Count, i => paints[i], i => 1, seed);
    }

    public bool CanReservePaint()
    {
        return GetRandomPaintsCountReadyToUnlock() > 0;
    }

    public bool TryReserveToUnlock(int count)
    {
        if (GetRandomPaintsCountReadyToUnlock() < count)
        {
            return false;
        }

        reservedCount += count;
        return true;
    }

    public void CancelReserve(int count)
    {
        // Clamped at zero, so cancelling more than was reserved cannot make the count negative.
        reservedCount = Math.Max(0, reservedCount - count);
    }

    public void SuspendEventPaintsChanged()
    {
        eventPaintsChangedIsSuspended = true;
    }

    /// <summary>
    /// Suspends do not nest: one resume ends any number of suspend calls and raises PaintsChanged
    /// at most once.
    /// </summary>
    public void ResumeEventPaintsChanged()
    {
        if (!eventPaintsChangedIsSuspended)
        {
            return;
        }

        eventPaintsChangedIsSuspended = false;
        if (eventPaintsChangedWillRaiseOnResume)
        {
            eventPaintsChangedWillRaiseOnResume = false;
            PaintsChanged();
        }
    }

    private void RaisePaintsChanged()
    {
        if (eventPaintsChangedIsSuspended)
        {
            eventPaintsChangedWillRaiseOnResume = true;
            return;
        }
        PaintsChanged();
    }

    #region ISaveable
    /// <summary>
    /// OnLoad only adds on top of this state, so this reset must run first or the loaded paints
    /// would merge with the old ones.
    /// </summary>
    public void CleanupBeforeOnLoad()
    {
        unlockedPaints = new HashSet<Paint> { StartPaint };
        Current = StartPaint;
        HaveNewPaint = false;
        reservedCount = 0;
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        JArray unlocked;
        // Entries that fail ParsePaint are skipped, and a missing list leaves only the start
        // paint.
        if (loaderServer.LoadItem(SavePrefix + "UnlockedPaints", out unlocked, null))
        {
            foreach (var token in unlocked)
            {
                Paint paint;
                if (ParsePaint(token.ToString(), out paint))
                {
                    unlockedPaints.Add(paint);
                }
            }
        }

        string current;
        Paint currentPaint;
        // A saved current paint is used only if it parses and is unlocked; otherwise the start
        // paint stays current.
        if (loaderServer.LoadItem(SavePrefix + "Current", out current, null) && ParsePaint(current, out currentPaint) && IsPaintUnlocked(currentPaint))
        {
            Current = currentPaint;
        }

        bool haveNewPaint;
        loaderServer.LoadItem(SavePrefix + "HaveNewPaint", out haveNewPaint, false);
        HaveNewPaint = haveNewPaint;
    }

    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        // Paints are saved by name, which ParsePaint reads back on load.
        saverServer.SaveItem(SavePrefix + "UnlockedPaints", new JArray(unlockedPaints.Select(p => p.ToString())));
        saverServer.SaveItem(SavePrefix + "Current", Current.ToString());
        saverServer.SaveItem(SavePrefix + "HaveNewPaint", HaveNewPaint);
    }
    #endregion
}
