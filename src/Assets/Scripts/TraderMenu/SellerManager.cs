/*
 * Runs the trader in two directions. LoadItems fills the settings and the reward pool from the
 * config. CheckDateForGenerateSlots draws new deals once the refresh period has passed, and it
 * resets the per-slot sale counts, the trader's coins and his purchase tally at the same time.
 * Sales to the player go through sellCounts, which raises prices and is checked against the rank's
 * sell limit. Purchases from the player go through boughtItems and MoneyLeft. Each change raises
 * an event for the UI, and the whole state is saved to and loaded from the server saver under one
 * key prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SaveGame;

// The trader: the deals he sells (slots of rewards drawn from the config's "sellerReward_N" rows, renewed every few
// hours, each sold a limited number of times at a price that grows), and the player's items and parts he buys with
// the coins he has (SellerLimits by rank, plus what the player paid him).
public class SellerManager : CommonReader, ISaveable
{
    /// <summary>
    /// Every saved key starts with this, for example "SellerManager.MoneyLeft".
    /// </summary>
    private const string SavePrefix = "SellerManager.";

    /// <summary>
    /// Built once when the type initializes; the private constructor keeps it the only one.
    /// </summary>
    private static readonly SellerManager instance = new SellerManager();

    private readonly PossibleRewards slotRewards = new PossibleRewards("sellerReward");
    private List<QuestReward> slots;
    /// <summary>
    /// How many times each slot was bought in the current period, matched to slots by index; it
    /// raises that slot's price and is checked against the rank's sell limit.
    /// </summary>
    private int[] sellCounts;
    private DateTime generateDate;
    /// <summary>
    /// Per name key (an item id or a car part id as text), how many the trader bought this period;
    /// cleared whenever deals regenerate.
    /// </summary>
    private Dictionary<string, int> boughtItems = new Dictionary<string, int>();
    private int unlockStars;
    private int priceIncreasePercent;
    private TimeSpan refreshPeriod;

    private SellerManager()
        : base("seller")
    {
        slotRewards.Init(PossibleRewards.LoadMode.RewardWeightColumns);
        slotRewards.Generator = new PossibleRewards.StashRewardGenerator();
        slotRewards.Resolver = new PossibleRewards.SimpleResolver { ExcludeItems = true };
    }

    public static SellerManager Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Each event starts with an empty handler, so raising it needs no null check.
    /// </summary>
    public event Action ItemsChanged = () => { };
    public event Action TradesChanged = () => { };
    public event Action<bool> IsNewStateChanged = isNew => { };

    public int SlotsToGenerate { get; private set; }

    public int PackCoinsCost { get; private set; }

    public int BadgesCoinsCost { get; private set; }

    public int MoneyLeft { get; private set; }

    public bool IsNew { get; private set; }

    public bool DidAppearOnQuestsPanel { get; set; }

    public bool DidAnimateNewDeals { get; set; }

    public bool IsSellerUnlocked
    {
        get { return MissionsStorage.Instance.GetTotalEarnedStars() >= unlockStars; }
    }

    public TimeSpan TimeRemainingUntilItemsRefresh
    {
        get
        {
            // The deadline is generateDate plus refreshPeriod measured against the NTPBasedDate
            // clock; a deadline already past is reported as zero, not negative.
            var remaining = generateDate + refreshPeriod - ConfigAndDateLoader.Instance.NTPBasedDate;
            return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
        }
    }

    public IEnumerable<InventoryItem> ItemsForSellToSeller
    {
        get { return ItemStorage.Instance.AvailableInventory; }
    }

    public IDictionary<CarPartId, int> CarPartsForSellToSeller
    {
        // Counts free parts per id: three free parts sharing one id become a single entry with the
        // value 3.
        get { return CarPartsManager.Instance.GetFreeParts().GroupBy(p => p.Id).ToDictionary(g => g.Key, g => g.Count()); }
    }

    public bool HaveTargetsForPlayerSell
    {
        get { return ItemsForSellToSeller.Any() || CarPartsForSellToSeller.Count > 0; }
    }

    public bool AllTargetsToPlayerSellLockedByLimit
    {
        get
        {
            var itemPrices = ItemsForSellToSeller.Select(i => GetBuyPrice(i.Item.Id, i.Item.BuyPrice));
            var partPrices = CarPartsForSellToSeller.Keys.Select(p => GetBuyPrice(p.ToString(), CarPartsManager.Instance.GetCarPartInfo(p, true).BuyPrice));
            // All on an empty sequence is true, so with nothing to offer this reports locked;
            // PlayerCanSellSomething checks HaveTargetsForPlayerSell first for that reason.
            return itemPrices.Concat(partPrices).All(IsBuyLimitReachedForPrice);
        }
    }

    public bool PlayerCanSellSomething
    {
        get { return HaveTargetsForPlayerSell && !AllTargetsToPlayerSellLockedByLimit; }
    }

    #region CommonReader
    public override void ClearLoadedItems()
    {
        slotRewards.ClearLoadedItems();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        var values = GetValues(dict, ItemPrefix);
        if (values == null)
        {
            return false;
        }

        SlotsToGenerate = Convert.ToInt32(values["SlotsToGenerate"]);
        PackCoinsCost = Convert.ToInt32(values["PackCoinsCost"]);
        BadgesCoinsCost = Convert.ToInt32(values["BadgesCoinsCost"]);
        priceIncreasePercent = Convert.ToInt32(values["PriceIncreasePercent"]);
        unlockStars = Convert.ToInt32(values["UnlockStars"]);
        refreshPeriod = TimeSpan.FromHours(Convert.ToDouble(values["RefreshHours"]));

        // Loading also fails when the pool holds fewer rewards than there are slots to generate.
        return slotRewards.LoadItems(dict) && slotRewards.Count >= SlotsToGenerate;
    }
    #endregion

    public void CheckDateForGenerateSlots(DateTime now)
    {
        // Regenerates only while the trader is unlocked and either no deals exist yet or the
        // period has passed: with 6 refresh hours and generateDate at 10:00, a call at 15:59
        // returns and a call at 16:00 regenerates.
        if (!IsSellerUnlocked || (slots != null && now < generateDate + refreshPeriod))
        {
            return;
        }

        slots = slotRewards.Resolve(slotRewards.GenerateList(SlotsToGenerate, DropManager.RandomSeed.Common), DropManager.RandomSeed.Common);
        sellCounts = new int[slots.Count];
        generateDate = now;
        // The trader's coins restart at his rank's buy budget; coins the player paid him earlier
        // in the period are dropped.
        MoneyLeft = SellerLimits.Instance.GetCurrentRankLimit().CoinsForBuy;
        boughtItems.Clear();

        ItemsChanged();
        TradesChanged();
        // SetIsNewState raises its event only on an actual change.
        SetIsNewState(true);
    }

    public void SetIsNewState(bool isNew)
    {
        if (IsNew == isNew)
        {
            return;
        }

        IsNew = isNew;
        IsNewStateChanged(IsNew);
    }

    public QuestReward GetSellSlotInfo(int index)
    {
        // Returns null when no deals exist or the index is past the last slot.
        return slots != null && index < slots.Count ? slots[index] : null;
    }

    public int GetSellPrice(int index, int basePrice)
    {
        // Each sale of the slot adds priceIncreasePercent to its price, and multiplying before
        // dividing keeps integer precision: a base of 200 at 25 percent, sold twice, gives 200 *
        // 150 / 100 = 300.
        return basePrice * (100 + priceIncreasePercent * sellCounts[index]) / 100;
    }

    public bool IsSellsLimitReached(int index)
    {
        return sellCounts[index] >= SellerLimits.Instance.GetCurrentRankLimit().CountItemsForSell;
    }

    public void AddSellCount(int index)
    {
        sellCounts[index]++;
        TradesChanged();
    }

    public void GiveMoneyToSeller(int amount)
    {
        MoneyLeft += amount;
        TradesChanged();
    }

    public bool HasRewardToSell(Predicate<CollectableItem> isItemFromBattleNeeded, Predicate<QuestReward> isRewardSuitable)
    {
        if (slots == null)
        {
            return false;
        }

        return slots.Where((reward, index) => !IsSellsLimitReached(index)).Any(reward =>
            (isRewardSuitable != null && isRewardSuitable(reward)) ||
            (isItemFromBattleNeeded != null && reward.ItemsList.Any(i => isItemFromBattleNeeded(i))));
    }

    public int GetBuyPrice(string nameKey, int price)
    {
        int count;
        boughtItems.TryGetValue(nameKey, out count);
        // Each earlier purchase of the same key lowers the offer: a price of 90 after two
        // purchases gives 90 / 3 = 30, and integer division drops remainders, so 100 / 3 gives 33.
        return price / (1 + count);
    }

    public bool IsBuyLimitReachedForPrice(int price)
    {
        // Locked when the trader can't afford the price, or when his purchases across all keys
        // have reached his rank's count.
        return price > MoneyLeft || boughtItems.Values.Sum() >= SellerLimits.Instance.GetCurrentRankLimit().CountItemsForBuy;
    }

    /// <summary>
    /// The increment lowers the next offer for the same key, so the cost of this purchase has to be
    /// read with GetBuyPrice before the call.
    /// </summary>
    public void AddSellerPurchase(string nameKey, int cost)
    {
        int count;
        boughtItems.TryGetValue(nameKey, out count);
        boughtItems[nameKey] = count + 1;
        MoneyLeft -= cost;
        TradesChanged();
    }

    #region ISaveable
    public void CleanupBeforeOnLoad()
    {
        // These are the values kept when the save lacks a key; with slots null, the next
        // CheckDateForGenerateSlots generates deals.
        slots = null;
        sellCounts = new int[0];
        generateDate = DateTime.MinValue;
        boughtItems = new Dictionary<string, int>();
        MoneyLeft = 0;
        IsNew = false;
        DidAppearOnQuestsPanel = false;
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        JArray savedSlots;
        JArray savedSellCounts;
        // Slots and counts are restored only as a pair; if either one is missing, both keep their
        // cleared values.
        if (loaderServer.LoadItem(SavePrefix + "Slots", out savedSlots, null) &&
            loaderServer.LoadItem(SavePrefix + "SellCounts", out savedSellCounts, null))
        {
            slots = savedSlots.Select(s => QuestReward.Parse(s.ToString())).ToList();
            sellCounts = savedSellCounts.Select(c => (int)c).ToArray();
        }

        JObject savedBoughtItems;
        if (loaderServer.LoadItem(SavePrefix + "BoughtItems", out savedBoughtItems, null))
        {
            boughtItems = savedBoughtItems.ToObject<Dictionary<string, int>>();
        }

        int moneyLeft;
        loaderServer.LoadItem(SavePrefix + "MoneyLeft", out moneyLeft, 0);
        MoneyLeft = moneyLeft;
        loaderServer.LoadItem(SavePrefix + "GenerateDate", out generateDate, DateTime.MinValue);
        bool isNew;
        loaderServer.LoadItem(SavePrefix + "IsNew", out isNew, false);
        IsNew = isNew;
        bool didAppear;
        loaderServer.LoadItem(SavePrefix + "DidAppearOnQuestsPanel", out didAppear, false);
        DidAppearOnQuestsPanel = didAppear;
    }

    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        // Slots and counts are written only once deals exist, so loading a save without them
        // leaves slots null.
        if (slots != null)
        {
            saverServer.SaveItem(SavePrefix + "Slots", new JArray(slots.Select(QuestRewardSaveToString.SaveToString)));
            saverServer.SaveItem(SavePrefix + "SellCounts", new JArray(sellCounts));
        }
        saverServer.SaveItem(SavePrefix + "BoughtItems", JObject.FromObject(boughtItems));
        saverServer.SaveItem(SavePrefix + "MoneyLeft", MoneyLeft);
        saverServer.SaveItem(SavePrefix + "GenerateDate", generateDate);
        saverServer.SaveItem(SavePrefix + "IsNew", IsNew);
        saverServer.SaveItem(SavePrefix + "DidAppearOnQuestsPanel", DidAppearOnQuestsPanel);
    }
    #endregion
}
