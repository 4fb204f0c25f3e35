/*
 * Helpers open the garage from the bottom buttons panel, find a slot button by its SlotID, pick an
 * entry from PutItemMenu's panels and read which roof items are active. The tests use them to
 * cover three things. First, the bus upgrade is refused for rank, then for money. Second, reward
 * parts and paints go onto the bus. Third, a garage closed and reopened works again. Each
 * persisting change is checked again after Host.Relaunch on the same folder.
 */
using System.Collections.Generic;
using System.Linq;
using Headless;
using UnityEngine.UI;
using Xunit;

// The garage (map's bus upgrade button): the bus level, the parts and paints the player got, what lies on the roof.
public class GarageTests
{
    /// <summary>
    /// Fails the test unless the tap and one frame leave a BusUpgradeMenu as the current menu.
    /// </summary>
    static BusUpgradeMenu OpenGarage()
    {
        MenuManager.Instance.BottomButtonsPanel.BusUpgradeButton.onClick.Invoke();
        Engine.RunFrame();
        return Assert.IsType<BusUpgradeMenu>(MenuManager.Instance.CurrentMenu);
    }

    static BusSlotButton Slot(BusUpgradeMenu garage, string id)
    {
        // Single fails the test if no slot, or more than one slot, has this ID.
        return Host.Field<List<BusSlotButton>>(garage, "slotButtons").Single(s => s.SlotID == id);
    }

    // Taps the slot and picks what the list offers for it.
    static void Pick(BusSlotButton slot, string button, System.Func<PutItemPanel.CollectableItemsWrapper, bool> which)
    {
        // The callers pass "buttonEmpty" for a slot with nothing in it and "buttonWithItem" for a
        // slot already filled.
        Host.Field<Button>(slot, button).onClick.Invoke();
        Engine.RunFrame();
        var panels = Host.Field<List<PutItemPanel>>(MenuManager.Instance.GetMenu<PutItemMenu>(), "panels");
        // Exactly one panel of the list must satisfy which, or Single fails the test.
        Host.Field<Button>(panels.Single(p => which(p.ItemObject)), "button").onClick.Invoke();
    }

    /// <summary>
    /// Each roof item's activeSelf, in the holder's list order, so the tests compare against fixed
    /// arrays such as { false, true, false }.
    /// </summary>
    static bool[] RoofShows(BusUpgradeMenu garage)
    {
        var skin = Host.Field<BusPresenter>(garage, "busPresenter").Skin;
        return Host.Field<List<BusRoof_Item>>(Host.Field<BusRoof_ItemsHolder>(skin, "roofItems"), "items").Select(i => i.gameObject.activeSelf).ToArray();
    }

    [Fact]
    public void TheBusIsUpgradedForCoinsAtTheNextRankAndStaysUpgraded()
    {
        var dataPath = Host.StartToMap();
        // The same button is tapped three times, under three different conditions.
        var upgrade = Host.Field<GreenButton>(OpenGarage(), "buttonUpgrade");
        // The cost is read at level 1 before any tap. Later cost + 10 is added and 10 must remain,
        // so the upgrade charges exactly this cost. With a cost of 500, 510 given leaves 10.
        var cost = BusManager.Instance.UpgradeCost;

        // Without the next rank the level stays 1 and the currencies menu stays hidden, so money
        // is not what refused it.
        upgrade.onClick.Invoke();
        Assert.Equal(1, BusManager.Instance.Level);
        Assert.False(MenuManager.Instance.GetMenu<CurrenciesMenu>().IsShowing);

        // Adding exactly the required XP reaches the next rank. The next tap then fails on money,
        // which opens the currencies menu.
        RankStorage.Instance.AddXP(RankStorage.Instance.RequiredXP);
        upgrade.onClick.Invoke();
        Assert.Equal(1, BusManager.Instance.Level);
        Assert.True(MenuManager.Instance.GetMenu<CurrenciesMenu>().IsShowing);

        MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, cost + 10);
        upgrade.onClick.Invoke();
        Assert.Equal(2, BusManager.Instance.Level);
        Assert.Equal(10, MoneyManager.Instance.Coins);
        Host.Relaunch(dataPath, () => Assert.Equal(2, BusManager.Instance.Level));
    }

    [Fact]
    public void APartAndAPaintGotAsRewardsGoOnTheBusAndTheRoofShowsWhatThePlayerHas()
    {
        var dataPath = Host.StartToMap();
        // The reward string gives the player the Window1 part and the red paint, as a quest reward
        // would.
        QuestReward.Parse("Window1 1;paint red").Give(false);
        var garage = OpenGarage();
        Assert.Equal(new[] { false, true, false }, RoofShows(garage)); // no coins, a full tank, no items

        // The empty Shield1 slot takes the Window1 part, which must then appear among the current
        // bus's equipped parts.
        Pick(Slot(garage, "Shield1"), "buttonEmpty", i => i.Part == CarPartId.Window1);
        Assert.Contains(CarPartsManager.Instance.GetEquippedParts(BusManager.Instance.CurrentBus), p => p.Id == CarPartId.Window1);

        // These 100 coins are what turns the first roof item on in the check that follows the
        // paint.
        MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, 100);
        Pick(Slot(garage, "Paint1"), "buttonWithItem", i => i.Paint == PaintManager.Paint.red);
        Assert.Equal(PaintManager.Paint.red, PaintManager.Instance.Current);
        Assert.Equal(new[] { true, true, false }, RoofShows(garage));

        Host.Relaunch(dataPath, () =>
        {
            Assert.Equal(PaintManager.Paint.red, PaintManager.Instance.Current);
            // After reloading, tapping the filled Shield1 slot takes the window off, which leaves
            // its UsedInCar at CarId.None.
            var window = CarPartsManager.Instance.GetEquippedParts(BusManager.Instance.CurrentBus).Single(p => p.Id == CarPartId.Window1);
            Host.Field<Button>(Slot(OpenGarage(), "Shield1"), "buttonWithItem").onClick.Invoke();
            Assert.Equal(CarId.None, window.UsedInCar);
        });
    }

    [Fact]
    public void TheGarageClosedOpensAgainWithItsSlots()
    {
        // The map's first frame after loading (its quests panels show the quests), then the log's faults from now on.
        Host.StartToMap();
        Engine.RunFrame();
        var faults = new List<string>();
        UnityEngine.Application.logMessageReceived += (text, stack, type) =>
        {
            if (type == UnityEngine.LogType.Exception || type == UnityEngine.LogType.Error)
                faults.Add(text);
        };
        QuestReward.Parse("Window1 1").Give(false);
        var first = OpenGarage();
        // The slot IDs are recorded in order; the reopened garage must list the same IDs in the
        // same order.
        var slots = Host.Field<List<BusSlotButton>>(first, "slotButtons").Select(s => s.SlotID).ToList();
        // Closed, it gives its bundle back once hidden.
        first.FullscreenCloseButtonClicked.Invoke();
        // A destroyed Unity object compares equal to null, so this waits up to 100 frames for the
        // closed menu to be destroyed.
        Assert.True(Engine.RunUntil(() => first == null, 100));

        // This opens a new menu, and equipping through it must still work.
        var garage = OpenGarage();
        Assert.Equal(slots, Host.Field<List<BusSlotButton>>(garage, "slotButtons").Select(s => s.SlotID));
        Pick(Slot(garage, "Shield1"), "buttonEmpty", i => i.Part == CarPartId.Window1);
        Assert.Contains(CarPartsManager.Instance.GetEquippedParts(BusManager.Instance.CurrentBus), p => p.Id == CarPartId.Window1);
        // Any error or exception logged while closing, reopening or equipping fails the test.
        Assert.Empty(faults);
    }
}
