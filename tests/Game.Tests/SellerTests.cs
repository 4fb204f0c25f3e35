/*
 * Exercises the trader through the map's shop menu in the headless engine. Each test starts the
 * map, records mission wins to reach the stars the trader needs, opens the shop and taps buttons
 * on deal cards or the sell panel. The helpers read coins, holdings and the saved deals before and
 * after an action, so each assertion compares a change. A RunUntil whose condition is always false
 * just runs a fixed number of frames so menus and rewards can settle.
 */
using System;
using System.Linq;
using Headless;
using UnityEngine;
using Xunit;

public class SellerTests
{
    // The map's shop button presents the shop, the trader's table at its top.
    static TraderContent OpenTrader()
    {
        MenuManager.Instance.BottomButtonsPanel.ShopButton.onClick.Invoke();
        Engine.RunUntil(() => false, 30);
        // The cast fails the test if the shop button presented some other menu.
        return Assert.IsType<AssistantPackShopMenu>(MenuManager.Instance.CurrentMenu).TraderContent;
    }

    // The trader's first deal: a card of his table.
    static QuestRewardCard Deal(TraderContent trader)
    {
        // Index 0 throws on an empty table, so the locked-trader test checks for no cards directly
        // instead of calling this.
        return trader.GetComponentsInChildren<QuestRewardCard>()[0];
    }

    static QuestRewardCardRefresher Buy(QuestRewardCard deal)
    {
        deal.GetComponentInChildren<ButtonBuyBig>().BuyButton.onClick.Invoke();
        Engine.RunUntil(() => false, 200);
        // Returns the card's refresher so the caller can read its price and purchased state after
        // the 200 frames of the purchase.
        return (QuestRewardCardRefresher)deal.Refresher;
    }

    // The missions' stars as the battle's end records them: seller.UnlockStars is 6.
    static void Win(int mission, int stars)
    {
        MissionsStorage.Instance.AddMissionWin(MissionsStorage.Instance.Missions.Keys.ElementAt(mission), stars);
    }

    static int Coins => MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins);

    // What a deal can give: items, car parts, shop boxes, stamina.
    static int Holdings()
    {
        // A sum of counts, so a bought reward raises it by exactly its item, part, pack and
        // stamina amounts.
        return ItemStorage.Instance.AvailableInventory.Sum(i => i.Count) + CarPartsManager.Instance.GetFreeParts().Count()
            + Shop.Instance.GetUnopenedAssistantPacksCount(Shop.Box.Shop_Box1) + StaminaManager.Instance.Stamina;
    }

    // The deals as the save keeps them.
    static string Deals()
    {
        // Joining the three slots' save strings lets one string comparison show that every deal
        // survived a relaunch unchanged.
        return string.Join("|", Enumerable.Range(0, 3).Select(i => QuestRewardSaveToString.SaveToString(SellerManager.Instance.GetSellSlotInfo(i))));
    }

    [Fact]
    public void ADealBoughtFromTheTraderTakesItsPriceAndGivesItsReward()
    {
        Host.StartToMap();
        // Two three-star wins make the six stars the trader needs.
        Win(0, 3);
        Win(1, 3);
        var trader = OpenTrader();
        var deal = (QuestRewardCardRefresher)Deal(trader).Refresher;
        var reward = SellerManager.Instance.GetSellSlotInfo(0);
        var price = deal.PriceAmount;
        // Adding exactly the price makes the later check of zero coins show that the whole price,
        // and no more, was taken.
        MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, price);
        StaminaManager.Instance.Remove(5); // room for a stamina deal
        var holdings = Holdings();

        Buy(Deal(trader));
        Assert.Equal(0, Coins);
        Assert.Equal(holdings + reward.Items.Values.Sum() + reward.CarParts.Values.Sum() + reward.Packs.Values.Sum() + reward.Stamina, Holdings());
        // The same deal once more costs half as much again (seller.PriceIncreasePercent).
        Assert.Equal(price * 3 / 2, deal.PriceAmount);
    }

    [Fact]
    public void TheTraderSellsNothingBeforeTheStarsNorForLessThanThePrice()
    {
        Host.StartToMap();
        Win(0, 3);
        // Two stars here leave the total at five, one short of unlocking.
        Win(1, 2);
        var trader = OpenTrader();
        Assert.False(trader.IsTraderActiveForAction);
        Assert.Empty(trader.GetComponentsInChildren<QuestRewardCard>());
        Assert.Null(SellerManager.Instance.GetSellSlotInfo(0));
        // Closing the shop lets the next OpenTrader start again from the map.
        MenuManager.Instance.CurrentMenu.RaiseMenuClosed();
        Engine.RunUntil(() => false, 30);

        Win(1, 3);
        trader = OpenTrader();
        Assert.True(trader.IsTraderActiveForAction);
        var price = ((QuestRewardCardRefresher)Deal(trader).Refresher).PriceAmount;
        // One coin short: the purchase must change nothing, not raise the price, and present the
        // currencies menu instead.
        MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, price - 1);
        var holdings = Holdings();
        var deal = Buy(Deal(trader));
        Assert.Equal(price - 1, Coins);
        Assert.Equal(holdings, Holdings());
        Assert.Equal(price, deal.PriceAmount);
        Assert.IsType<CurrenciesMenu>(MenuManager.Instance.CurrentMenu);
    }

    [Fact]
    public void DealsSellTwiceAndRenewAfterADayKeptOverARelaunch()
    {
        var dataPath = Host.StartToMap();
        Win(0, 3);
        Win(1, 3);
        var trader = OpenTrader();
        // Enough for both purchases, even with the price raised after the first.
        MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, 10000);
        Buy(Deal(trader));
        var deal = Buy(Deal(trader));
        // SellerLimit_rank_1: each deal sells twice.
        Assert.True(deal.IsPurchased);
        var coins = Coins;
        // A third tap on a deal that has sold out must not charge anything.
        Buy(Deal(trader));
        Assert.Equal(coins, Coins);

        // seller.RefreshHours (24) later, as the game's clock runs with its frames, the open trader renews his deals.
        var step = Engine.FrameStep;
        // Large frame steps move the game's clock quickly. The old step is restored straight after
        // so later frames run normally.
        Engine.FrameStep = 3600;
        var renewed = Engine.RunUntil(() => !SellerManager.Instance.IsSellsLimitReached(0), 40);
        Engine.FrameStep = step;
        Assert.True(renewed);
        // Renewal may be seen a little after the refresh point, so up to two hours of the new day
        // may already be gone.
        Assert.InRange(SellerManager.Instance.TimeRemainingUntilItemsRefresh, TimeSpan.FromHours(22), TimeSpan.FromHours(24));
        Assert.False(((QuestRewardCardRefresher)Deal(trader).Refresher).IsPurchased);
        var deals = Deals();
        // Comparing the saved deals before and after opening the trader shows that opening him
        // does not draw new deals.
        Host.Relaunch(dataPath, () =>
        {
            Assert.Equal(deals, Deals());
            Assert.Equal(3, OpenTrader().GetComponentsInChildren<QuestRewardCard>().Length);
            Assert.Equal(deals, Deals());
        });
    }

    [Fact]
    public void TheTraderBuysThePlayersItemsForLessEachTimeUpToHisLimit()
    {
        Host.StartToMap();
        Win(0, 3);
        Win(1, 3);
        ItemStorage.Instance.AddItem("item_knife", 5);
        var sell = Host.Field<UnityEngine.UI.Button>(OpenTrader(), "buttonSell");
        sell.onClick.Invoke();
        Engine.RunUntil(() => false, 30);
        var menu = Assert.IsType<SellMenu>(MenuManager.Instance.CurrentMenu);
        // A knife's price (100) divided by one more each time; SellerLimit_rank_1: four items, 300 coins.
        foreach (var coins in new[] { 100, 150, 183, 208 })
        {
            menu.GetComponentInChildren<PutItemPanel>().SellButton.onClick.Invoke();
            Engine.RunUntil(() => false, 100);
            Assert.Equal(coins, Coins);
        }
        // Of the 300-coin limit, 92 remain. After this the sell button no longer opens the sell
        // menu, and one of the five knives is left.
        Assert.Equal(300 - 208, SellerManager.Instance.MoneyLeft);
        Assert.IsType<AssistantPackShopMenu>(MenuManager.Instance.CurrentMenu);
        sell.onClick.Invoke();
        Engine.RunUntil(() => false, 30);
        Assert.IsType<AssistantPackShopMenu>(MenuManager.Instance.CurrentMenu);
        Assert.Equal(1, ItemStorage.Instance.AvailableInventory.Single().Count);
    }
}
