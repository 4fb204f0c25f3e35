/*
 * Drives the team screens through their buttons and checks the unit records, coins and items
 * behind them. Helpers open the team menu, find a unit's button in a named panel, open its card,
 * fill the card's slots through the put-item menu and press upgrade. Each helper runs frames so
 * that the next one finds the menu it expects. The tests relaunch from the same data path to check
 * that ranks, levels, coins, hires and zombiepedia pages come back from the save.
 */
using System.Collections.Generic;
using System.Linq;
using Headless;
using UnityEngine.UI;
using Xunit;
using static CreatureTemplate;

// The team (map's team button): a unit's upgrade and reset, a new unit hired at its rank, and the zombiepedia.
public class TeamTests
{
    static TeamMenu OpenTeam()
    {
        // Tapping the team button takes one frame before the team menu becomes the current menu.
        MenuManager.Instance.BottomButtonsPanel.TeamButton.onClick.Invoke();
        Engine.RunFrame();
        return Assert.IsType<TeamMenu>(MenuManager.Instance.CurrentMenu);
    }

    static UnitButton Button(TeamMenu team, string panel, CreatureType unit)
    {
        // Single fails the test if the panel's button list holds no button for the unit, or more
        // than one.
        return Host.Field<List<UnitButton>>(Host.Field<object>(team, panel), "buttons").Single(b => b.UnitId == unit);
    }

    // Taps the unit in the team and returns its card.
    static UnitUpgradeContent OpenCard(TeamMenu team, string panel, CreatureType unit)
    {
        Host.Field<Button>(Button(team, panel, unit), "button").onClick.Invoke();
        Engine.RunFrame();
        var card = MenuManager.Instance.GetMenu<CardMenu>();
        Assert.True(card.IsShowing);
        Assert.Equal(unit, card.UnitId);
        return Host.Field<UnitUpgradeContent>(card, "content");
    }

    // Puts into each slot of the card the first item that the list offers for it.
    static void FillSlots(UnitUpgradeContent card)
    {
        // For each slot, the empty button opens the put-item list, one frame lets the list build,
        // and the first panel's button puts that item in.
        foreach (var slot in Host.Field<List<CollectableItemSlot>>(card, "slots"))
        {
            Host.Field<Button>(slot, "buttonEmpty").onClick.Invoke();
            Engine.RunFrame();
            var panels = Host.Field<List<PutItemPanel>>(MenuManager.Instance.GetMenu<PutItemMenu>(), "panels");
            Host.Field<Button>(panels.First(), "button").onClick.Invoke();
        }
    }

    static void Upgrade(UnitUpgradeContent card)
    {
        Host.Field<GreenButton>(card, "buttonUpgrade").onClick.Invoke();
        // The wait ends when the card unlocks or after 300 frames; its result is not asserted, so
        // the callers' rank checks show whether the upgrade happened.
        Engine.RunUntil(() => !MenuManager.Instance.GetMenu<CardMenu>().Locked, 300);
    }

    static int Rank(CreatureType unit)
    {
        return UnitUpgradeManager.Instance.GetRecord(unit).CurrentRank;
    }

    // The values that the unit's first level took from its items: health, melee, fortune.
    static (int, int, int) FirstLevel(CreatureType unit)
    {
        var record = UnitUpgradeManager.Instance.GetRecord(unit);
        return (record.GetUpgrade(UnitUpgradeManager.UpgradeType.Health, 1), record.GetUpgrade(UnitUpgradeManager.UpgradeType.Melee, 1),
            record.GetUpgrade(UnitUpgradeManager.UpgradeType.Fortune, 1));
    }

    static void GiveUpgradeItems()
    {
        // One of each of the three items; the tests expect these to fill the three slots of
        // h_naked's first level.
        foreach (var item in new[] { "item_bread", "item_chocolate", "item_clover" })
            ItemStorage.Instance.AddItem(item, 1);
    }

    [Fact]
    public void UpgradingAUnitTakesItsItemsAndCoinsAndIsSaved()
    {
        var dataPath = Host.StartToMap();
        MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, 1000);
        GiveUpgradeItems();
        // Read before the upgrade, so the coins checked below are 1000 minus this cost; for
        // example, a cost of 100 leaves 900.
        var cost = UnitUpgradeManager.Instance.GetRequirement(CreatureType.h_naked).UpgradeCost;

        var card = OpenCard(OpenTeam(), "teamMenuPanelDefenders", CreatureType.h_naked);
        FillSlots(card);
        Upgrade(card);

        Assert.Equal(1, Rank(CreatureType.h_naked));
        Assert.Equal(1000 - cost, MoneyManager.Instance.Coins);
        // The upgrade uses up the items placed in the slots, so no free inventory is left.
        Assert.Empty(ItemStorage.Instance.AvailableInventory);
        Assert.Equal((1, 1, 1), FirstLevel(CreatureType.h_naked));
        Host.Relaunch(dataPath, () =>
        {
            // The level keeps its items' values (one a rarity, as the save holds them) and the battle bonus they give.
            Assert.Equal(1, Rank(CreatureType.h_naked));
            Assert.Equal(1000 - cost, MoneyManager.Instance.Coins);
            Assert.Equal((1, 1, 1), FirstLevel(CreatureType.h_naked));
            Assert.Equal(1, UnitUpgradeManager.Instance.GetBonusBattle(CreatureType.h_naked).MeleeDamage);
        });
    }

    [Fact]
    public void AnUpgradeNeedsItsItemsAndItsCoins()
    {
        Host.StartToMap();
        var card = OpenCard(OpenTeam(), "teamMenuPanelDefenders", CreatureType.h_naked);

        // With no items in the slots, pressing upgrade leaves the unit at rank 0.
        Upgrade(card);
        Assert.Equal(0, Rank(CreatureType.h_naked));

        GiveUpgradeItems();
        FillSlots(card);
        Upgrade(card);
        Assert.Equal(0, Rank(CreatureType.h_naked));
        // This test adds items but no coins, so the upgrade stops at the currencies menu and the
        // three placed items stay reserved for h_naked instead of being used.
        Assert.True(MenuManager.Instance.GetMenu<CurrenciesMenu>().IsShowing);
        Assert.Equal(3, ItemStorage.Instance.UnitReservedItems.GetItemsCount(CreatureType.h_naked));
    }

    [Fact]
    public void ChangingAUnitsStatsOnItsCardPutsOtherItemsIntoALevelForItsCost()
    {
        // At the rank that unlocks it, the card of a unit upgraded shows its reset button, which shows the panels of its levels.
        Host.StartToMap();
        MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, 1000);
        // Two rank-ups from rank 1 reach rank 3, the rank at which the card's reset button can
        // appear.
        RankStorage.Instance.AddXP(RankStorage.Instance.RequiredXP);
        RankStorage.Instance.AddXP(RankStorage.Instance.RequiredXP);
        GiveUpgradeItems();
        var card = OpenCard(OpenTeam(), "teamMenuPanelDefenders", CreatureType.h_naked);
        var reset = Host.Field<Button>(card, "buttonReset");
        Assert.False(reset.gameObject.activeSelf);
        FillSlots(card);
        Upgrade(card);
        Assert.True(reset.gameObject.activeSelf);
        reset.onClick.Invoke();
        // One upgrade gives one level panel; Single fails the test on any other count.
        var level = Assert.Single(Host.Field<List<UnitUpgradePanel>>(card, "upgradePanels"));

        // The level's items are cleared and rarer ones put in; set for the level's cost, they give their values.
        foreach (var item in new[] { "item_blood", "item_helmet", "item_horseshoe" })
            ItemStorage.Instance.AddItem(item, 1);
        Host.Field<Button>(level, "editButton").onClick.Invoke();
        foreach (var slot in Host.Field<CollectableItemSlot[]>(level, "slots"))
        {
            Host.Field<Button>(slot, "buttonEmpty").onClick.Invoke();
            var panels = Host.Field<List<PutItemPanel>>(MenuManager.Instance.GetMenu<PutItemMenu>(), "panels");
            // The list may take frames to fill; Single then expects exactly one offered item per
            // slot, the rarer item added for it.
            Engine.RunUntil(() => panels.Count > 0, 10);
            Host.Field<Button>(panels.Single(), "button").onClick.Invoke();
        }
        var coins = MoneyManager.Instance.Coins;
        var set = Host.Field<GreenButton>(level, "setUpgradeButton");
        // Coins are taken to zero first, so setting the level fails and the three rarer items stay
        // free in the inventory.
        MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, coins);
        set.onClick.Invoke();
        Assert.Equal(3, ItemStorage.Instance.AvailableInventory.Count());
        MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, coins);
        set.onClick.Invoke();

        // The edit changes the first level's values to (2, 2, 2) but not the rank, and the level-1
        // cost is paid from the coins read before removal.
        Assert.Equal(1, Rank(CreatureType.h_naked));
        Assert.Equal((2, 2, 2), FirstLevel(CreatureType.h_naked));
        Assert.Equal(coins - UnitUpgradeManager.Instance.GetRequirement(CreatureType.h_naked, 1).UpgradeCost, MoneyManager.Instance.Coins);
        Assert.Empty(ItemStorage.Instance.AvailableInventory);
    }

    [Fact]
    public void ANewUnitIsHiredForCoinsOnceThePlayerHasItsRank()
    {
        var dataPath = Host.StartToMap();
        MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, 1000);
        var team = OpenTeam();
        var notFound = Host.Field<List<TeamMenuPanelNeedRank>>(Host.Field<TeamMenuPanelNotFound>(team, "teamMenuPanelNotFound"), "unitsNotFoundRankRows");
        // Before rank 2, h_cop sits in a rank row of the not-found panel and is locked.
        Assert.Contains(notFound, row => Host.Field<List<UnitButton>>(row, "buttons").Any(b => b.UnitId == CreatureType.h_cop));
        Assert.True(UnitsManager.Instance.GetUnitUnlockInfo(CreatureType.h_cop).IsLocked);

        RankStorage.Instance.AddXP(RankStorage.Instance.RequiredXP);
        Assert.Equal(2, RankStorage.Instance.PlayerLevel);
        // The team menu stays open, and after the rank-up its collection panel is expected to
        // offer h_cop for hire without being reopened.
        Assert.Equal(UnitButton.ButtonType.AvailableToHire, Button(team, "teamMenuPanelCollection", CreatureType.h_cop).CurrentButtonType);

        var card = OpenCard(team, "teamMenuPanelCollection", CreatureType.h_cop);
        Host.Field<Button>(card, "buttonHire").onClick.Invoke();
        var cost = UnitsManager.Instance.GetCost(CreatureType.h_cop);
        Assert.False(UnitsManager.Instance.GetUnitUnlockInfo(CreatureType.h_cop).IsLocked);
        Assert.Equal(1000 - cost, MoneyManager.Instance.Coins);
        Host.Relaunch(dataPath, () => Assert.False(UnitsManager.Instance.GetUnitUnlockInfo(CreatureType.h_cop).IsLocked));
    }

    static ZombiepediaMenu OpenZombiepedia()
    {
        Host.Field<Button>(MenuManager.Instance.BottomButtonsPanel, "zombiepediaButton").onClick.Invoke();
        var book = Assert.IsType<ZombiepediaMenu>(MenuManager.Instance.CurrentMenu);
        // The book renders its pages over frames, so the helper returns only after rendering has
        // finished, within 100 frames.
        Assert.True(Engine.RunUntil(() => !book.Rendering, 100));
        return book;
    }

    [Fact]
    public void TheZombiepediaTurnsToTheZombiesOfTheMissionsWon()
    {
        var dataPath = Host.StartToMap();
        var next = Host.Field<Button>(OpenZombiepedia(), "buttonNext");
        // A new save has no zombies to turn to, so the next-page button is not interactable.
        Assert.False(next.interactable);

        // A save with a mission won and no zombie in the book: its zombies are added when it loads.
        MissionsStorage.Instance.AddMissionAttempt(1);
        MissionsStorage.Instance.AddMissionWin(1, 3);
        Host.Relaunch(dataPath, () =>
        {
            // The new zombies light the button's red mark until the book is opened.
            var mark = Host.Field<UnityEngine.RectTransform>(MenuManager.Instance.BottomButtonsPanel.UpgradeNotification, "zombiepediaNotification").gameObject;
            Assert.True(mark.activeSelf);
            var book = OpenZombiepedia();
            Assert.False(mark.activeSelf);
            var turn = Host.Field<Button>(book, "buttonNext");
            Assert.True(turn.interactable);
            turn.onClick.Invoke();
            // The wait ends when the button is usable again or the last page is reached, within
            // 600 frames; page 2 is then the last, with a texture on the right page.
            Assert.True(Engine.RunUntil(() => turn.interactable || ZombiepediaManager.Instance.LastPageReached(), 600));
            Assert.Equal(2, ZombiepediaManager.Instance.LastPage);
            Assert.NotNull(Host.Field<RawImage>(book, "rightPage").texture);
        });
    }
}
