/*
 * Holds the game's shop state as one static instance: per-box reward tables, bundle contents and
 * prices read from a config dictionary, unopened pack counts per box, and the lists of bought and
 * visited bundles. Init must run once to create a PossibleRewards per box. ClearLoadedItems then
 * LoadItems fill the config-driven data from a key-value dictionary. CleanupBeforeOnLoad then
 * OnLoad rebuild the player state that most members read, and OnSave writes it back. Purchase
 * methods give rewards, log analytics, stamp LastPurchaseDateTime and raise events; pack-count
 * events can be held back between SuspendEventPacksChanged and ResumeEventPacksChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Billing;
using static Discount;
using SaveGame;
using System.Linq;

public class Shop : CommonReader, ISaveable
{
    /// <summary>
    /// Shared by the Starter and StarterSale entries in ShopBundleRewards, so both bundles unlock
    /// the same unit and paint; IsSameContentBundleBought relies on this pairing.
    /// </summary>
    private static readonly CreatureTemplate.CreatureType[] StarterUnits = { CreatureTemplate.CreatureType.h_jailer };
    private static readonly PaintManager.Paint[] StarterPaints = { PaintManager.Paint.black };

    private static readonly CreatureTemplate.CreatureType[] SwatUnits =
    {
        CreatureTemplate.CreatureType.h_ballisticShielder,
        CreatureTemplate.CreatureType.h_soldierCap,
        CreatureTemplate.CreatureType.h_swat,
        CreatureTemplate.CreatureType.h_flamethrower
    };

    private static readonly CreatureTemplate.CreatureType[] CircusUnits =
    {
        CreatureTemplate.CreatureType.h_berserker,
        CreatureTemplate.CreatureType.h_saw,
        CreatureTemplate.CreatureType.h_queen
    };

    private static readonly CreatureTemplate.CreatureType[] SpecopsUnits =
    {
        CreatureTemplate.CreatureType.h_specops
    };

    private static readonly CreatureTemplate.CreatureType[] HeistUnits =
    {
        CreatureTemplate.CreatureType.h_austin
    };

    private static readonly CreatureTemplate.CreatureType[] AgentUntis =
    {
        CreatureTemplate.CreatureType.h_agent
    };

    /// <summary>
    /// Empty arrays, not null, so the Contains calls in HaveShopBundleWithUnit,
    /// PaintBoughtByShopBundle and the rest need no null checks.
    /// </summary>
    private static readonly PaintManager.Paint[] NoPaints = { };
    private static readonly CreatureTemplate.CreatureType[] NoUnits = { };

    /// <summary>
    /// Values are used as list indexes via (int)box in GetChestCountInBoxPack, and loops run from
    /// Shop_Box1 while below Count, so Count must stay after every real box; Last is the same value
    /// as Count.
    /// </summary>
    public enum Box
    {
        Shop_Box1 = 0,
        LegBox,
        Count,
        Last = Count
    }

    /// <summary>
    /// Group a bundle belongs to, as worked out by GetShopBundleCategory; None means the bundle is
    /// in none of the three random arrays.
    /// </summary>
    public enum ShopBundleCategory
    {
        None = 0,
        RandomCoinsBundle,
        RandomPremBundle,
        RandomValuePack
    }

    /// <summary>
    /// Every member except None gets config keys in LoadItems and an entry in ShopBundleRewards.
    /// Names are saved as text and parsed back case-sensitively, so renaming a member makes
    /// ParseBundleList skip saved entries under the old name.
    /// </summary>
    public enum ShopBundleType
    {
        None = 0,
        Starter,
        Swat,
        Circus,

        CoinsBundle1,
        CoinsBundle2,
        CoinsBundle3,
        CoinsBundle4,
        CoinsBundle5,

        PremBundle1,
        PremBundle2,
        PremBundle3,
        PremBundle4,
        PremBundle5,

        Specops,
        Heist,

        ValuePack1,
        ValuePack2,
        ValuePack3,
        ValuePack4,
        StarterSale,
        Agent
    }

    // The bundles as saves older than the products name them (ProductsManager moves them to products).
    public enum ObsoleteShopBundleType
    {
        None = 0,
        Starter,
        Swat,
        Circus,

        CoinsBundle1,
        CoinsBundle2,
        CoinsBundle3,
        CoinsBundle4,
        CoinsBundle5,

        PremBundle1,
        PremBundle2,
        PremBundle3,
        PremBundle4,
        PremBundle5,

        Specops,
        Heist,

        ValuePack1,
        ValuePack2,
        ValuePack3,
        ValuePack4,
        StarterSale,
        Agent
    }

    /// <summary>
    /// Units and paints a bundle unlocks; fixed in code, unlike ShopBundleInfo, which comes from
    /// config.
    /// </summary>
    public class ShopBundleInfoReward
    {
        public ShopBundleInfoReward(CreatureTemplate.CreatureType[] creatures, PaintManager.Paint[] paints)
        {
            Creatures = creatures;
            Paints = paints;
        }

        public CreatureTemplate.CreatureType[] Creatures { get; private set; }
        public PaintManager.Paint[] Paints { get; private set; }
    }

    /// <summary>
    /// Per-bundle config from LoadItems: currencies to give, count of Shop_Box1 packs, count of
    /// LegBox packs and an image index that defaults to -1 when its key is absent.
    /// </summary>
    public class ShopBundleInfo
    {
        public ShopBundleInfo(QuestReward currencies, int milPacks, int legBoxes, int image)
        {
            Currencies = currencies;
            MilPacks = milPacks;
            LegBoxes = legBoxes;
            Image = image;
        }

        public QuestReward Currencies { get; private set; }
        public int MilPacks { get; private set; }
        public int LegBoxes { get; private set; }
        public int Image { get; private set; }
    }

    private static readonly ShopBundleInfoReward EmptyBundleReward = new ShopBundleInfoReward(NoUnits, NoPaints);

    /// <summary>
    /// Holds every ShopBundleType except None; indexing with None throws KeyNotFoundException, so a
    /// new bundle type needs an entry here before it can be bought or queried.
    /// </summary>
    private static readonly Dictionary<ShopBundleType, ShopBundleInfoReward> ShopBundleRewards =
        new Dictionary<ShopBundleType, ShopBundleInfoReward>
        {
            {
                ShopBundleType.Starter, new ShopBundleInfoReward(StarterUnits, StarterPaints)
            },
            {
                ShopBundleType.Swat, new ShopBundleInfoReward(SwatUnits, NoPaints)
            },
            {
                ShopBundleType.Circus, new ShopBundleInfoReward(CircusUnits,
                    new[] { PaintManager.Paint.circus })
            },
            {
                ShopBundleType.Specops, new ShopBundleInfoReward(SpecopsUnits,
                    new[] { PaintManager.Paint.specops })
            },
            {
                ShopBundleType.Heist, new ShopBundleInfoReward(HeistUnits,
                    new[] { PaintManager.Paint.heist })
            },
            {
                ShopBundleType.CoinsBundle1, EmptyBundleReward
            },
            {
                ShopBundleType.CoinsBundle2, EmptyBundleReward
            },
            {
                ShopBundleType.CoinsBundle3, EmptyBundleReward
            },
            {
                ShopBundleType.CoinsBundle4, EmptyBundleReward
            },
            {
                ShopBundleType.CoinsBundle5, EmptyBundleReward
            },
            {
                ShopBundleType.PremBundle1, EmptyBundleReward
            },
            {
                ShopBundleType.PremBundle2, EmptyBundleReward
            },
            {
                ShopBundleType.PremBundle3, EmptyBundleReward
            },
            {
                ShopBundleType.PremBundle4, EmptyBundleReward
            },
            {
                ShopBundleType.PremBundle5, EmptyBundleReward
            },
            {
                ShopBundleType.ValuePack1, EmptyBundleReward
            },
            {
                ShopBundleType.ValuePack2, EmptyBundleReward
            },
            {
                ShopBundleType.ValuePack3, EmptyBundleReward
            },
            {
                ShopBundleType.ValuePack4, EmptyBundleReward
            },
            {
                ShopBundleType.StarterSale, new ShopBundleInfoReward(StarterUnits, StarterPaints)
            },
            {
                ShopBundleType.Agent, new ShopBundleInfoReward(AgentUntis, NoPaints)
            }
        };

    /// <summary>
    /// Membership lists read only by GetShopBundleCategory.
    /// </summary>
    private static readonly ShopBundleType[] RandomCoinsBundles =
    {
        ShopBundleType.CoinsBundle1,
        ShopBundleType.CoinsBundle2,
        ShopBundleType.CoinsBundle3,
        ShopBundleType.CoinsBundle4,
        ShopBundleType.CoinsBundle5
    };

    private static readonly ShopBundleType[] RandomPremBundles =
    {
        ShopBundleType.PremBundle1,
        ShopBundleType.PremBundle2,
        ShopBundleType.PremBundle3,
        ShopBundleType.PremBundle4,
        ShopBundleType.PremBundle5
    };

    private static readonly ShopBundleType[] RandomValuePacks =
    {
        ShopBundleType.ValuePack1,
        ShopBundleType.ValuePack2,
        ShopBundleType.ValuePack3,
        ShopBundleType.ValuePack4
    };

    /// <summary>
    /// Filled by Init with one entry per box; a second Init call would throw on the duplicate key.
    /// </summary>
    private Dictionary<Box, PossibleRewards> shopRewards = new Dictionary<Box, PossibleRewards>();
    /// <summary>
    /// Created during static initialisation; the private constructor passes an empty string to
    /// CommonReader.
    /// </summary>
    private static Shop instance = new Shop();

    /// <summary>
    /// Null until CleanupBeforeOnLoad runs. Being a SortedDictionary, OnSave writes the boxes in
    /// enum order.
    /// </summary>
    private SortedDictionary<Box, int> unopenedAssistantPacks;
    public event Action AssistantPacksCountChanged = delegate { };

    /// <summary>
    /// While true, AddUnopenedPack records a pending notification in the next field instead of
    /// raising events.
    /// </summary>
    private bool eventPacksChangedIsSuspended;
    private bool eventPacksChangedWillRaiseOnResume;

    /// <summary>
    /// Saved and loaded; changed only through UpdateNotificationShopBundle, which raises
    /// NotificationUpdated on each real change.
    /// </summary>
    private bool notificationShopBundlesActive;
    private bool isViewedByShopButton;

    /// <summary>
    /// Created empty in ClearLoadedItems and filled in LoadItems with an entry for each bundle type
    /// but None.
    /// </summary>
    private Dictionary<ShopBundleType, ShopBundleInfo> shopBundlesInfos;
    /// <summary>
    /// Never holds duplicates: ParseBundleList throws on a repeat and BuyShopBundle returns early
    /// for an already-bought bundle.
    /// </summary>
    private List<ShopBundleType> boughtShopBundles;
    /// <summary>
    /// After OnLoad it contains every bought bundle as well as those passed to ActivateBundle.
    /// </summary>
    private List<ShopBundleType> visitedShopBundles;

    public event Action<Billing.ProductId> CoinPacksBoughtForIAP = delegate { };
    public event Action<Billing.ShopUtils.IAPPacks, Billing.ProductId> BoxPackBoughtForIAP = delegate { };
    public event Action<Billing.ProductId> AssistantPackBought = delegate { };

    public event Action<ShopBundleType> ShopBundleBought = delegate { };
    public event Action ActiveShopBundleChecked = delegate { };
    public event Action NotificationUpdated = delegate { };

    /// <summary>
    /// Zero-based; index i holds config key "shop_coinsAmount" with i + 1, so index 0 reads
    /// "shop_coinsAmount1".
    /// </summary>
    private int[] coinPacksAmounts;
    /// <summary>
    /// Indexed by (int)Box, appended in enum order by LoadItems.
    /// </summary>
    private List<int> showRewardBoxCounts;

    private Shop()
        : base(string.Empty)
    {
    }

    public static Shop Instance
    {
        get { return instance; }
    }

    public bool IsTutorialCompleted { get; private set; }

    public bool HasUnopenedAssistantPacks
    {
        // Zero or negative counts do not count as unopened.
        get { return unopenedAssistantPacks.Any(p => p.Value > 0); }
    }

    public bool NeedNotification
    {
        // True when any pack is unopened or the bundle notification flag is on.
        get { return HasUnopenedAssistantPacks || notificationShopBundlesActive; }
    }

    /// <summary>
    /// Passed as the first argument to Give in the supply, legendary and coin pack purchases.
    /// </summary>
    public bool IsAssistantPackShopPanelActive { get; set; }

    public bool IsViewedByShopButton
    {
        get { return isViewedByShopButton; }
    }

    public bool IsAnyBundleBought
    {
        get { return boughtShopBundles.Any(); }
    }

    public int BoughtShopBundlesCount
    {
        get { return boughtShopBundles.Count; }
    }

    public ShopConfig ShopConfig { get; private set; }
    public Billing.ShopUtils.CoinPacksForCurrency CoinPacksForCurrency { get; private set; }
    public Billing.ShopUtils.BoxPacksForCurrency BoxPacksForCurrency { get; private set; }
    public Billing.ShopUtils.LegendaryBoxesForIAP LegendaryBoxesForIAP { get; private set; }

    public DateTime LastPurchaseDateTime { get; private set; }

    /// <summary>
    /// Prefixes messages with "Shop: " for the Unity console.
    /// </summary>
    private static void Log(string msg)
    {
        UnityEngine.Debug.Log("Shop: " + msg);
    }

    /// <summary>
    /// Checks coins, then premium, then value packs; for example PremBundle3 gives
    /// RandomPremBundle, while Starter or Agent give None.
    /// </summary>
    public static ShopBundleCategory GetShopBundleCategory(ShopBundleType bundle)
    {
        if (RandomCoinsBundles.Contains(bundle))
        {
            return ShopBundleCategory.RandomCoinsBundle;
        }
        if (RandomPremBundles.Contains(bundle))
        {
            return ShopBundleCategory.RandomPremBundle;
        }
        if (RandomValuePacks.Contains(bundle))
        {
            return ShopBundleCategory.RandomValuePack;
        }
        return ShopBundleCategory.None;
    }

    /// <summary>
    /// Valid only after LoadItems; LegBox reads index 1.
    /// </summary>
    public int GetChestCountInBoxPack(Box boxType)
    {
        return showRewardBoxCounts[(int)boxType];
    }

    /// <summary>
    /// Hooks ResumeEventPacksChanged to scene-controller changes, so suspended pack events are
    /// released when the scene changes. Each box loads a table named "shopReward_" plus the
    /// lowercased box name, e.g. "shopReward_legbox".
    /// </summary>
    public void Init()
    {
        Game.Instance.SceneControllerChanged += delegate { ResumeEventPacksChanged(); };

        for (Box box = Box.Shop_Box1; box < Box.Count; box++)
        {
            PossibleRewards r = new PossibleRewards("shopReward_" + box.ToString().ToLowerInvariant());
            r.Init(PossibleRewards.LoadMode.RewardWeightColumns);
            r.Generator = new PackRewardsGenerator();
            r.Resolver = new PossibleRewards.SimpleResolver();
            shopRewards.Add(box, r);
        }
    }

    /// <summary>
    /// Throws a plain Exception instead of KeyNotFoundException; after LoadItems only None is
    /// missing.
    /// </summary>
    public ShopBundleInfo GetShopBundleInfo(ShopBundleType bundleType)
    {
        if (!shopBundlesInfos.ContainsKey(bundleType))
            throw new Exception("Not found bundle info by type: " + bundleType);
        ShopBundleInfo info = shopBundlesInfos[bundleType];
        return info;
    }

    public CreatureTemplate.CreatureType[] GetUnitsUnlockingByShopBundle(ShopBundleType shopBundle)
    {
        return ShopBundleRewards[shopBundle].Creatures;
    }

    public bool IsShopBundleBought(ShopBundleType shopBundle)
    {
        return boughtShopBundles.Contains(shopBundle);
    }

    /// <summary>
    /// Returns whether the counterpart of Starter or StarterSale was bought; any other bundle gives
    /// false even when it was itself bought.
    /// </summary>
    public bool IsSameContentBundleBought(ShopBundleType shopBundle)
    {
        switch (shopBundle)
        {
            case ShopBundleType.Starter:
                return IsShopBundleBought(ShopBundleType.StarterSale);
            case ShopBundleType.StarterSale:
                return IsShopBundleBought(ShopBundleType.Starter);
        }
        return false;
    }

    public PaintManager.Paint[] GetPaintsUnlockingByShopBundle(ShopBundleType shopBundle)
    {
        return ShopBundleRewards[shopBundle].Paints;
    }

    /// <summary>
    /// Searches the static table, not the player's purchases; compare UnitBoughtByShopBundle.
    /// </summary>
    public bool HaveShopBundleWithUnit(CreatureTemplate.CreatureType unit)
    {
        return ShopBundleRewards.Any(c => c.Value.Creatures.Contains(unit));
    }

    public bool HaveShopBundleWithPaint(PaintManager.Paint paint)
    {
        return ShopBundleRewards.Any(c => c.Value.Paints.Contains(paint));
    }

    /// <summary>
    /// A unit counts as bought when any bought bundle's static reward lists it.
    /// </summary>
    public bool UnitBoughtByShopBundle(CreatureTemplate.CreatureType unit)
    {
        return boughtShopBundles.Any(c => ShopBundleRewards[c].Creatures.Contains(unit));
    }

    public bool PaintBoughtByShopBundle(PaintManager.Paint paint)
    {
        return boughtShopBundles.Any(c => ShopBundleRewards[c].Paints.Contains(paint));
    }

    /// <summary>
    /// Parses the id case-insensitively, so "legbox" yields LegBox and true. A name that fails to
    /// parse returns false with box set to Shop_Box1; "Count", "Last" or the number "2" parse but
    /// have no entry in shopRewards, so they also return false.
    /// </summary>
    public bool HasCargoInfo(string id, out Box box)
    {
        try
        {
            box = (Box)Enum.Parse(typeof(Box), id, true);
        }
        catch (Exception)
        {
            box = Box.Shop_Box1;
            return false;
        }

        return shopRewards.ContainsKey(box);
    }

    public PossibleRewards GetBoxRewards(Box id)
    {
        return shopRewards[id];
    }

    /// <summary>
    /// Folds the cloned rewards with QuestReward's + operator, starting from an empty QuestReward.
    /// </summary>
    public QuestReward GetBoxRewardsAsQuestReward(Box id)
    {
        return shopRewards[id].QuestRewardsClone.Aggregate(new QuestReward(), (sum, reward) => sum + reward);
    }

    public void CompleteTutorial()
    {
        IsTutorialCompleted = true;
    }

    /// <summary>
    /// A negative value, meaning packs taken away, marks the tutorial completed. TryGetValue leaves
    /// 0 for a missing box, so the first call creates the entry; e.g. LegBox +2 then -1 leaves 1.
    /// While suspended, any number of calls leads to a single pair of events on resume.
    /// </summary>
    public void AddUnopenedPack(Box key, int value)
    {
        if (value < 0)
        {
            CompleteTutorial();
        }

        int currentValue;
        unopenedAssistantPacks.TryGetValue(key, out currentValue);
        unopenedAssistantPacks[key] = currentValue + value;

        if (eventPacksChangedIsSuspended)
        {
            // will raise events later onResume
            eventPacksChangedWillRaiseOnResume = true;
        }
        else
        {
            AssistantPacksCountChanged();
            NotificationUpdated();
        }
    }

    /// <summary>
    /// Returns 0 for a box with no entry.
    /// </summary>
    public int GetUnopenedAssistantPacksCount(Box key)
    {
        int result;
        unopenedAssistantPacks.TryGetValue(key, out result);
        return result;
    }

    /// <summary>
    /// Must run before LoadItems, which adds into the collections made here; without it a reload
    /// would throw on duplicate bundle keys and append a second set of box counts.
    /// </summary>
    public override void ClearLoadedItems()
    {
        foreach (KeyValuePair<Box, PossibleRewards> p in shopRewards)
        {
            p.Value.ClearLoadedItems();
        }
        shopBundlesInfos = new Dictionary<ShopBundleType, ShopBundleInfo>();

        ShopConfig = null;
        showRewardBoxCounts = new List<int>();
    }

    /// <summary>
    /// For each bundle except None, reads keys "shopBundle_&lt;Name&gt;_currency", "_packs",
    /// "_legBox" and "_image", e.g. "shopBundle_Swat_packs", defaulting to empty, 0, 0 and -1. The
    /// number of coin packs comes from Billing.ShopUtils.CoinPacksInfo.ElementCount. Always returns
    /// true.
    /// </summary>
    public override bool LoadItems(Dictionary<string, object> dict)
    {
        foreach (KeyValuePair<Box, PossibleRewards> p in shopRewards)
        {
            p.Value.LoadItems(dict);
        }
        foreach (ShopBundleType shopBundle in Enum.GetValues(typeof(ShopBundleType)))
        {
            if (shopBundle == ShopBundleType.None)
            {
                continue;
            }
            string prefix = "shopBundle_" + shopBundle + "_";
            QuestReward currencies = QuestReward.Parse((string) GetValue(dict, prefix + "currency", string.Empty), null);
            int milPacks = Convert.ToInt32(GetValue(dict, prefix + "packs", "0"));
            int legBoxes = Convert.ToInt32(GetValue(dict, prefix + "legBox", "0"));
            int image = Convert.ToInt32(GetValue(dict, prefix + "image", "-1"));
            ShopBundleInfo info = new ShopBundleInfo(currencies, milPacks, legBoxes, image);
            shopBundlesInfos.Add(shopBundle, info);
        }

        Billing.ShopUtils.CoinPacksForIAP coinPacksInfo = Billing.ShopUtils.CoinPacksInfo;
        coinPacksAmounts = new int[coinPacksInfo.ElementCount];
        for (int i = 0; i < coinPacksInfo.ElementCount; i++)
        {
            int coinPackAmount = Convert.ToInt32(GetValue(dict, "shop_coinsAmount" + (i + 1), 1, true));
            coinPacksAmounts[i] = coinPackAmount;
        }

        for (Box box = Box.Shop_Box1; box < Box.Count; box++)
        {
            // Keys use the lowercased box name, e.g. "shop_boxCount_legbox", with a default of 1.
            int boxCount = Convert.ToInt32(GetValue(dict, "shop_boxCount_" + box.ToString().ToLowerInvariant(), 1, true));
            showRewardBoxCounts.Add(boxCount);
        }

        ShopConfig = new ShopConfig(dict);

        // These three are built from ShopConfig, so they must follow its creation.
        CoinPacksForCurrency = new Billing.ShopUtils.CoinPacksForCurrency(ShopConfig.CoinPacks);
        BoxPacksForCurrency = new Billing.ShopUtils.BoxPacksForCurrency(ShopConfig.BoxPacks);
        LegendaryBoxesForIAP = new Billing.ShopUtils.LegendaryBoxesForIAP(ShopConfig.LegendaryBoxesIaps);

        return true;
    }

    #region ISaveable

    /// <summary>
    /// Writes everything through saverServer. Packs are saved as "name count" pairs joined by ';',
    /// e.g. "shop_box1 3;legbox 1"; bundle lists as enum names joined by ';'.
    /// </summary>
    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        string data = string.Join(";",
            unopenedAssistantPacks.Select(p => p.Key.ToString().ToLowerInvariant() + (" " + p.Value)).ToArray());
        saverServer.SaveItem("Shop.UnopenedAssistantPacks", data);

        saverServer.SaveItem("Shop.IsTutorialCompleted", IsTutorialCompleted);

        string boughtData = string.Join(";",
            boughtShopBundles.Select(p => p.ToString()).ToArray());
        saverServer.SaveItem("Shop.boughtShopBundles", boughtData);

        string visitedData = string.Join(";",
            visitedShopBundles.Select(p => p.ToString()).ToArray());
        saverServer.SaveItem("Shop.visitedShopBundles", visitedData);

        saverServer.SaveItem("Shop.notificationShopBundlesActive", notificationShopBundlesActive);

        saverServer.SaveItem("Shop.isViewedByShopButton", isViewedByShopButton);

        saverServer.SaveItem("Shop.LastPurchaseDateTime", LastPurchaseDateTime);
    }

    /// <summary>
    /// Must run before OnLoad, which adds into these collections; Add would otherwise throw on a
    /// box already present.
    /// </summary>
    void ISaveable.CleanupBeforeOnLoad()
    {
        unopenedAssistantPacks = new SortedDictionary<Box, int>();
        boughtShopBundles = new List<ShopBundleType>();
        visitedShopBundles = new List<ShopBundleType>();
    }

    /// <summary>
    /// Pack lines that do not split into exactly two parts are skipped; an unknown box name makes
    /// Enum.Parse throw. Every bought bundle is then added to the visited list.
    /// </summary>
    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        string data = loaderServer.LoadItem<string>("Shop.UnopenedAssistantPacks", string.Empty);
        string[] lines = data.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string line in lines)
        {
            string[] values = line.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            if (values.Length == 2)
            {
                Box type = (Box)Enum.Parse(typeof(Box), values[0], true);
                unopenedAssistantPacks.Add(type, Convert.ToInt32(values[1]));
            }
        }

        IsTutorialCompleted = loaderServer.LoadItem<bool>("Shop.IsTutorialCompleted", false);

        string boughtData = loaderServer.LoadItem<string>("Shop.boughtShopBundles", string.Empty);
        ParseBundleList(boughtData, boughtShopBundles);
        string visitedData = loaderServer.LoadItem<string>("Shop.visitedShopBundles", string.Empty);
        ParseBundleList(visitedData, visitedShopBundles);
        foreach (ShopBundleType shopBundleType in boughtShopBundles)
        {
            if (!visitedShopBundles.Contains(shopBundleType))
            {
                visitedShopBundles.Add(shopBundleType);
            }
        }

        // A separate boolean key; when set, Starter is added to the bought list if the list lacked
        // it.
        bool loadedStarterPackWasBought = loaderServer.LoadItem<bool>("Shop.StarterPackWasBought", false);
        if (loadedStarterPackWasBought && !boughtShopBundles.Contains(ShopBundleType.Starter))
        {
            boughtShopBundles.Add(ShopBundleType.Starter);
        }

        notificationShopBundlesActive = loaderServer.LoadItem<bool>("Shop.notificationShopBundlesActive", false);
        isViewedByShopButton = loaderServer.LoadItem<bool>("Shop.isViewedByShopButton", false);

        // DateTime.MinValue when no purchase time was saved.
        LastPurchaseDateTime = loaderServer.LoadItem<DateTime>("Shop.LastPurchaseDateTime", DateTime.MinValue);
    }

    /// <summary>
    /// Parses names case-sensitively. An unknown name is logged and skipped, while "None" or a name
    /// already in the list throws.
    /// </summary>
    private void ParseBundleList(string data, List<ShopBundleType> listToAdd)
    {
        string[] strShopBundleTypes = data.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string strShopBundleType in strShopBundleTypes)
        {
            ShopBundleType shopBundleType = ShopBundleType.None;
            try
            {
                shopBundleType = (ShopBundleType)Enum.Parse(typeof(ShopBundleType), strShopBundleType);
            }
            catch (ArgumentException)
            {
                Debug.LogWarning("Failed to parse shop bundle type in Shop.ISaveable.OnLoad(): " + strShopBundleType);
                continue;
            }
            if (shopBundleType == ShopBundleType.None)
            {
                throw new Exception("Detected ShopBundleType = None in Shop.ISaveable.OnLoad(): " + strShopBundleType);
            }
            if (listToAdd.Contains(shopBundleType))
            {
                throw new Exception("Trying to add bought shop bundle more than once in Shop.ISaveable.OnLoad(): " +
                                    strShopBundleType);
            }
            listToAdd.Add(shopBundleType);
        }
    }

    #endregion

    /// <summary>
    /// Marks the bundle visited and turns the bundle notification on.
    /// </summary>
    public void ActivateBundle(ShopBundleType bundle)
    {
        if (!visitedShopBundles.Contains(bundle))
        {
            visitedShopBundles.Add(bundle);
        }
        UpdateNotificationShopBundle(true);
    }

    public void RaiseActiveShopBundleChecked()
    {
        ActiveShopBundleChecked();
    }

    public void ActivateValuePack()
    {
        UpdateNotificationShopBundle(true);
    }

    public void ShopContentViewed()
    {
        UpdateNotificationShopBundle(false);
    }

    public void MarkAsViewedByShopButton()
    {
        isViewedByShopButton = true;
    }

    /// <summary>
    /// None when the shop-bundle discount service has no current discount or its element is not a
    /// DiscountElementShopBundle.
    /// </summary>
    public ShopBundleType ActiveShopBundle
    {
        get
        {
            ISavingDiscount currentDiscount = DiscountsManager.Instance.Services[ServiceTypes.ShopBundle].Current;
            if (currentDiscount == null)
            {
                return ShopBundleType.None;
            }

            DiscountElementShopBundle shopBundleElement = currentDiscount.Element as DiscountElementShopBundle;

            if (shopBundleElement == null)
            {
                return ShopBundleType.None;
            }

            return shopBundleElement.Bundle;
        }
    }

    /// <summary>
    /// Returns whatever TryGetProduct writes to its out parameter, without checking its returned
    /// flag.
    /// </summary>
    public Product ActiveShopBundleProduct
    {
        get
        {
            Product product;
            ProductsManager.Instance.TryGetProduct(ProductsManager.GetProductId(ActiveShopBundle), out product);
            return product;
        }
    }

    /// <summary>
    /// Same lookup as ActiveShopBundle, but through the value-pack service and
    /// DiscountElementValuePack.
    /// </summary>
    public ShopBundleType ActiveValuePack
    {
        get
        {
            ISavingDiscount currentDiscount = DiscountsManager.Instance.Services[ServiceTypes.ValuePack].Current;
            if (currentDiscount == null)
            {
                return ShopBundleType.None;
            }

            DiscountElementValuePack valuePackElement = currentDiscount.Element as DiscountElementValuePack;

            if (valuePackElement == null)
            {
                return ShopBundleType.None;
            }

            return valuePackElement.Pack;
        }
    }

    /// <summary>
    /// Raises NotificationUpdated only when the flag really changes, so repeated calls with the
    /// same value stay silent.
    /// </summary>
    private void UpdateNotificationShopBundle(bool isActive)
    {
        if (isActive == notificationShopBundlesActive)
        {
            return;
        }
        notificationShopBundlesActive = isActive;
        NotificationUpdated();
    }

    /// <summary>
    /// Reward comes from SupplyPacksInfo by product id; raises both BoxPackBoughtForIAP and
    /// AssistantPackBought, unlike the legendary purchase, which raises only the first.
    /// </summary>
    public void BuyShoxBox1PackForIAP(Billing.ProductId id)
    {
        Billing.ShopUtils.SupplyPacksForIAP iap = Billing.ShopUtils.SupplyPacksInfo;
        QuestReward reward = iap.GetRewardByProductID(id);
        reward.Give(IsAssistantPackShopPanelActive, true, DropManager.RandomSeed.Common);

        Analytics.Instance.LogRewardReceived("BuyShoxBox1PackForIAP_" + id, reward);

        LastPurchaseDateTime = ConfigAndDateLoader.Instance.NTPBasedDate;

        BoxPackBoughtForIAP(iap, id);
        AssistantPackBought(id);
    }

    /// <summary>
    /// Uses the LegendaryBoxesForIAP built in LoadItems, so LoadItems must have run.
    /// </summary>
    public void BuyLegendaryBoxesForIAP(Billing.ProductId id)
    {
        Billing.ShopUtils.LegendaryBoxesForIAP iap = LegendaryBoxesForIAP;
        QuestReward reward = iap.GetRewardByProductID(id);
        reward.Give(IsAssistantPackShopPanelActive, true, DropManager.RandomSeed.Common);

        Analytics.Instance.LogRewardReceived("BuyLegendaryBoxesForIAP_" + id, reward);

        LastPurchaseDateTime = ConfigAndDateLoader.Instance.NTPBasedDate;

        BoxPackBoughtForIAP(iap, id);
    }

    /// <summary>
    /// Gives the coin reward for the product id, logs it and raises CoinPacksBoughtForIAP.
    /// </summary>
    public void BuyCoinPackForIAP(Billing.ProductId id)
    {
        QuestReward reward = Billing.ShopUtils.CoinPacksInfo.GetRewardByProductID(id);
        reward.Give(IsAssistantPackShopPanelActive, true, DropManager.RandomSeed.Common);

        Analytics.Instance.LogRewardReceived("BuyCoinPackForIAP_" + id, reward);

        LastPurchaseDateTime = ConfigAndDateLoader.Instance.NTPBasedDate;

        CoinPacksBoughtForIAP(id);
    }

    /// <summary>
    /// Does not touch boughtShopBundles, so a value pack can be bought again. E.g. MilPacks 2 and
    /// LegBoxes 1 give 2 Shop_Box1 packs and 1 LegBox pack, with currencies given separately; all
    /// are summed into fullReward for analytics.
    /// </summary>
    public void BuyValuePackForIAP(ShopBundleType valuePack, Billing.ProductId id)
    {
        // The && chain checks MenuManager.Instance for null before GetMenu is called.
        bool confirmedByPlayer = Game.Instance.SceneController is MapController && MenuManager.Instance != null &&
                                 MenuManager.Instance.GetMenu<AssistantPackShopMenu>().gameObject.activeInHierarchy;

        ShopBundleInfo info = shopBundlesInfos[valuePack];

        info.Currencies.Give(confirmedByPlayer, false, DropManager.RandomSeed.Common);

        QuestReward fullReward = new QuestReward();
        fullReward += info.Currencies;

        int milPacksCount = info.MilPacks;

        if (milPacksCount > 0)
        {
            QuestReward milBoxesReward = new QuestReward { Packs = new SortedDictionary<Box, int> { { Box.Shop_Box1, milPacksCount } } };

            milBoxesReward.Give(confirmedByPlayer, true, DropManager.RandomSeed.Common);
            
            fullReward += milBoxesReward;
        }

        int legBoxesCount = info.LegBoxes;

        if (legBoxesCount > 0)
        {
            QuestReward legBoxesReward = new QuestReward {Packs = new SortedDictionary<Box, int> {{Box.LegBox, legBoxesCount}}};
            legBoxesReward.Give(confirmedByPlayer, true, DropManager.RandomSeed.Common);

            fullReward += legBoxesReward;
        }

        Analytics.Instance.LogRewardReceived("BuyValuePackForIAP_" + id, fullReward);

        LastPurchaseDateTime = ConfigAndDateLoader.Instance.NTPBasedDate;

        // Ends the current value-pack discount after the purchase, when one is active.
        DiscountValuePackService discountValuePackService = DiscountsManager.Instance.Services[ServiceTypes.ValuePack] as DiscountValuePackService;
        if (discountValuePackService.Current != null)
        {
            discountValuePackService.RemoveCurrentValuePack(DiscountsManager.Instance.Now);
        }

        ShopBundleBought(valuePack);
    }

    /// <summary>
    /// A bundle already bought is logged and ignored. The player counts as confirming when the map
    /// scene shows the assistant pack menu or the offer menu. The bundle is added to the bought
    /// list before rewards are given; currencies and Shop_Box1 packs are given here.
    /// </summary>
    public void BuyShopBundle(ShopBundleType shopBundle, Billing.ProductId productId, string shopProductId)
    {
        Log("Buy shop bundle: " + shopBundle);
        if (boughtShopBundles.Contains(shopBundle))
        {
            Log("WARNING bundle was bought more than 1 times: " + shopBundle);
            return;
        }

        bool playerConfirmed = false;
        if (Game.Instance.SceneController is MapController && MenuManager.Instance != null)
        {
            playerConfirmed =
                MenuManager.Instance.GetMenu<AssistantPackShopMenu>().gameObject.activeInHierarchy ||
                MenuManager.Instance.GetMenu<OfferMenu>().gameObject.activeInHierarchy;
        }

        boughtShopBundles.Add(shopBundle);
        ShopBundleInfo info = shopBundlesInfos[shopBundle];
        info.Currencies.Give(playerConfirmed, false, DropManager.RandomSeed.Common);

        QuestReward fullReward = new QuestReward();
        fullReward += info.Currencies;

        int milPacksCount = info.MilPacks;

        if (milPacksCount > 0)
        {
            QuestReward milBoxesReward = new QuestReward { Packs = new SortedDictionary<Box, int> { { Box.Shop_Box1, milPacksCount } } };

            milBoxesReward.Give(playerConfirmed, true, DropManager.RandomSeed.Common);

            fullReward += milBoxesReward;
        }

        // Paint events are suspended only when the bundle has a paint not yet unlocked and the
        // player confirmed.
        bool haveNewPaints = ShopBundleRewards[shopBundle].Paints.Any(p => !PaintManager.Instance.IsPaintUnlocked(p));

        if (haveNewPaints && playerConfirmed)
        {
            PaintManager.Instance.SuspendEventPaintsChanged();
        }

        // Read before ShopBundleBought is raised, so handlers that change the discount do not
        // alter this decision; discounts are then processed after the handlers run.
        ISavingDiscount currentDiscount = DiscountsManager.Instance.Services[ServiceTypes.ShopBundle].Current;
        bool processShopPromoDiscount = false;
        if (currentDiscount != null)
        {
            DiscountElementShopBundle shopBundleDiscountElement = currentDiscount.Element as DiscountElementShopBundle;
            if (shopBundleDiscountElement != null && shopBundleDiscountElement.Bundle == shopBundle)
            {
                processShopPromoDiscount = true;
            }
        }

        Analytics.Instance.LogBoughtShopBundle(shopBundle, productId, shopProductId);

        if (!fullReward.IsEmpty)
        {
            Analytics.Instance.LogRewardReceived("Shop.BuyShopBundle." + shopBundle, fullReward);
        }

        LastPurchaseDateTime = ConfigAndDateLoader.Instance.NTPBasedDate;

        ShopBundleBought(shopBundle);

        if (processShopPromoDiscount)
        {
            DiscountsManager.Instance.ProcessDiscounts(ProcessReasons.ShopBundleBought);
        }
    }

    /// <summary>
    /// Pack-count events stay held until ResumeEventPacksChanged, which Init also triggers on each
    /// scene-controller change.
    /// </summary>
    public void SuspendEventPacksChanged()
    {
        eventPacksChangedIsSuspended = true;
    }

    /// <summary>
    /// Does nothing unless suspended; raises the held events once if any pack change happened while
    /// suspended.
    /// </summary>
    public void ResumeEventPacksChanged()
    {
        if (!eventPacksChangedIsSuspended)
        {
            return;
        }

        eventPacksChangedIsSuspended = false;
        if (eventPacksChangedWillRaiseOnResume)
        {
            eventPacksChangedWillRaiseOnResume = false;
            AssistantPacksCountChanged();
            NotificationUpdated();
        }
    }

    /// <summary>
    /// Index 0 matches config key "shop_coinsAmount1"; an index outside the loaded pack count
    /// throws IndexOutOfRangeException.
    /// </summary>
    public int GetCoinPackAmount(int zeroBasedIndex)
    {
        return coinPacksAmounts[zeroBasedIndex];
    }
}
