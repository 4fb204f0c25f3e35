/*
 * Singleton owner of all offers and of the shared unlocker instances. Init must run before
 * LoadItems, because it creates the collections that loading fills. LoadItems builds offers from
 * config, and the save hooks persist their progress on the server side only. After a save load or
 * an NTP date update every offer is re-checked, and change events are buffered so Changed fires at
 * most once per pass. It also decides which units offers may use and which discount applies to a
 * unit.
 */
using SaveGame;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class OffersManager : CommonReader, ISaveable
{
    public event Action Changed = () => { };
    Dictionary<string, OfferUnlocker> unlockers;
    Dictionary<int, Offer> offers;
    
    private bool isBufferingEvents;
    private bool isEventPending;


    private OffersManager() : base(string.Empty) { }
    public static readonly OffersManager Instance = new OffersManager();

    public bool DenyDeactivationByTime { get; set; }

    public static TimeSpan ParseConfigTime(float minutes)
    {
        return TimeSpan.FromMinutes(minutes);
    }

    public void Init()
    {
        // The keys are the names used in each offer's unlockers list.
        unlockers = new Dictionary<string, OfferUnlocker>()
        {
            { "rank", new OfferUnlockerRank() },
            { "once", new OfferUnlockerOnce() },
            { "after", new OfferUnlockerAfter() },
            { "cooldown", new OfferUnlockerCooldown() },
            { "noCoinsBundle", new OfferUnlockerNoCoinsBundle() }
        };

        offers = new Dictionary<int, Offer>();

        ConfigAndDateLoader.Instance.NTPDateChanged += OnNtpDateChanged;
        SaveGameService.Instance.Loaded += SaveLoaded;
    }
    
    /// <summary>
    /// Buffering is turned on so that many offers changing together produce one Changed event. For
    /// example, three offers activating at load give one event.
    /// </summary>
    private void SaveLoaded()
    {
        isBufferingEvents = true;

        foreach (var o in offers)
            o.Value.UpdateActiveCheckAll();

        FlushEvents();
    }

    private void OnNtpDateChanged(DateTime ntpTime)
    {
        isBufferingEvents = true;

        foreach (var o in offers)
        {
            // Cooldowns depend on time, so these offers get the full check, while the rest only
            // need their duration checked.
            if (o.Value.HaveUnlocker<OfferUnlockerCooldown>())
                o.Value.UpdateActiveCheckAll();
            else
                o.Value.UpdateActiveCheckDuration();
        }

        FlushEvents();
    }

    public Offer GetActiveOffer()
    {
        return offers.Values.FirstOrDefault(c => c.Active);
    }

    /// <summary>
    /// Returns the newest LastPassedTime among passed offers, or MinValue if none has passed.
    /// </summary>
    public DateTime GetLastPassedTime()
    {
        var time = DateTime.MinValue;
        foreach (var pair in offers)
        {
            var c = pair.Value;
            if (c.IsPassed() && c.Save.LastPassedTime > time)
                time = c.Save.LastPassedTime;
        }

        return time;
    }

    public bool IsOfferPassed(int offerId)
    {
        if (!offers.ContainsKey(offerId))
            return false;

        return offers[offerId].IsPassed();
    }

    public bool IsOfferTargetsInPlayerCollection(int offerId)
    {
        if (!offers.ContainsKey(offerId))
            return false;

        var offer = offers[offerId];
        var units = UnitsManager.Instance.AvailableUnits.Select(c => c.UnitId).ToList();
        // Random targets always count as satisfied, while fixed targets must be among the player's
        // available units.
        return offer.Config.Targets.All(c => c.Random || units.Contains(c.Get(GetUnitsAvailableForOffers())));
    }

    /// <summary>
    /// Detaches every offer before clearing, so offers left over from a previous load stop reacting
    /// to events.
    /// </summary>
    public override void ClearLoadedItems()
    {
        foreach (var offerPair in offers)
        {
            offerPair.Value.ActiveChanged -= OfferStateChanged;
            offerPair.Value.Unsubscribe();
        }
        offers.Clear();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        int defaultDiscount = Convert.ToInt32(GetValue(dict, "offer_default_discount", 0, true));
        TimeSpan defaultDuration = ParseConfigTime(Convert.ToSingle(GetValue(dict, "offer_default_duration", 0, true))); //In minutes

        var list = GetValue(dict, "offer_list", string.Empty, true).ToString();
        // Each comma-separated entry must be an integer. A repeated id makes offers.Add throw.
        var offerNumbers = list.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).Select(t => Convert.ToInt32(t));

        foreach (var offerNumber in offerNumbers)
        {
            Offer offer = new Offer(this, dict, offerNumber, unlockers, defaultDiscount, defaultDuration);
            offers.Add(offerNumber, offer);
            offer.ActiveChanged += OfferStateChanged;
        }

        return false;
    }

    /// <summary>
    /// Only offers that have been activated at least once have a Save to store, and only the server
    /// saver receives them.
    /// </summary>
    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        List<Offer.SaveInfo> datas = new List<Offer.SaveInfo>();
        
        foreach (var p in offers)
        {
            if (p.Value.Save == null)
                continue;

            datas.Add(p.Value.Save);
        }

        saverServer.SaveItem("OffersManager.offersData", JArray.FromObject(datas));
    }

    /// <summary>
    /// Clears every Save and the Active flag, so offers missing from the loaded data start fresh.
    /// </summary>
    void ISaveable.CleanupBeforeOnLoad()
    {
        foreach (var pair in offers)
        {
            pair.Value.CleanSave();
        }
    }

    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        List<Offer.SaveInfo> loadedOffersSaveInfo = null;

        // Only server-side data is stored.
        var value = loaderServer.LoadItem("OffersManager.offersData", new JArray());
        loadedOffersSaveInfo = value.ToObject<List<Offer.SaveInfo>>();
        
        // Saved entries whose offer id is no longer configured are skipped.
        foreach (var info in loadedOffersSaveInfo)
        {
            if (offers.ContainsKey(info.Id))
                offers[info.Id].LoadSave(info);
        }
    }

    public Offer GetById(int id)
    {
        Offer offer;
        offers.TryGetValue(id, out offer);
        return offer;
    }
    
    /// <summary>
    /// Outside a buffered pass the event fires at once, and during one it waits for FlushEvents.
    /// Changed also drives the after unlockers, so one flush can trigger another re-evaluation,
    /// which repeats only while some offer still changes state.
    /// </summary>
    private void OfferStateChanged(Offer offer)
    {
        isEventPending = true;
        if (isBufferingEvents == false)
            FlushEvents();
    }
    
    /// <summary>
    /// Buffering is cleared before Changed is raised, so changes caused by its handlers fire
    /// directly.
    /// </summary>
    private void FlushEvents()
    {
        isBufferingEvents = false;

        if (isEventPending == false)
            return;
        
        isEventPending = false;
        Changed();
    }

    /// <summary>
    /// Excludes units that any shop bundle contains. The query is lazy, so it reads the current
    /// shop state each time it is enumerated.
    /// </summary>
    public IEnumerable<CreatureTemplate> GetUnitsAvailableForOffers()
    {
        var all = UnitsManager.Instance.UnitsCanBeBoughtForInGameCurrency;
        return all.Where(c => Shop.Instance.HaveShopBundleWithUnit(c.UnitId) == false);
    }
    
    public bool HaveAnyDiscount()
    {
        var availableUnits = GetUnitsAvailableForOffers();
        return offers.Any(pair => pair.Value.HaveAnyDiscount(availableUnits));
    }

    /// <summary>
    /// The unit must be offerable right now. Among the offers, the first one in dictionary order
    /// that has the unit selected supplies the discount.
    /// </summary>
    public DiscountInfo GetDiscountInfo(CreatureTemplate.CreatureType unitType)
    {
        var availableUnitTypes = GetUnitsAvailableForOffers().Select(u => u.UnitId);
        if (availableUnitTypes.Contains(unitType) == false)
            return null;

        foreach (var pair in offers)
        {
            var discount = pair.Value.GetDiscountInfo(unitType);
            if (discount != null)
                return discount;
        }

        return null;
    }
}
