/*
 * Opens the time boxes menu from the map's right quests panel, lets the game's clock run until a
 * box is ready, and claims its coins. It also checks the clock bar's box that spins bring. The
 * helpers Open, Close and Claim are shared by the tests. Each call to Open records another 3-star
 * win, so the stars reach the menu's threshold.
 */
using System.Linq;
using Headless;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TimeBoxesTests
{
    // The player's stars open the time boxes (param_TimeBoxesUnlockStars: 3); the button they bring to the map's right
    // quests panel presents the menu.
    static TimeBoxesMenu Open()
    {
        // Three stars on the first stored mission reach the unlock count; the quests panel then
        // has 100 frames to add the time boxes button.
        MissionsStorage.Instance.AddMissionWin(MissionsStorage.Instance.Missions.Keys.First(), 3);
        var shown = Host.Field<ScrollRect>(MapController.Instance.QuestsPanels[1], "scrollRect").content;
        BaseQuestButton button = null;
        Assert.True(Engine.RunUntil(() => (button = shown.GetComponentsInChildren<BaseQuestButton>().FirstOrDefault(b => b.Type == BaseQuestButton.QuestType.TimeBoxes)) != null, 100));
        button.Button.onClick.Invoke();
        // A condition that is never true makes RunUntil run all 60 frames, giving the menu time to
        // open.
        Engine.RunUntil(() => false, 60);
        return Assert.IsType<TimeBoxesMenu>(MenuManager.Instance.CurrentMenu);
    }

    static void Close(TimeBoxesMenu menu)
    {
        Host.Field<Button>(menu, "fullscreenCloseButton").onClick.Invoke();
        Engine.RunUntil(() => false, 30);
    }

    static GameObject Claim(TimeBoxesMenu menu, TimeBoxInfo box)
    {
        // The box's panel is found by its BoxInfo; whether its claim button is active shows
        // whether the box can be claimed.
        return menu.GetComponentsInChildren<TimeBoxesMenuPanel>().First(p => p.BoxInfo == box).transform.Find("buttonClaim").gameObject;
    }

    [Fact]
    public void ABoxOpensOverTimeAndItsRewardIsClaimed()
    {
        Host.StartToMap();
        var money = MoneyManager.Instance;
        // A new player's first box is the tutorial's (3 minutes); the others open in 1 to 8 hours.
        var boxes = TimeBoxes.Instance;
        var box = Enumerable.Range(0, boxes.GetBoxCount()).Select(boxes.GetBoxInfo).First(b => b.State == TimeBoxes.BoxState.Opening);
        var menu = Open();
        Assert.False(Claim(menu, box).activeSelf);
        Close(menu);

        // The game's clock runs with its frames.
        var step = Engine.FrameStep;
        // At 60 seconds a frame, 600 frames are 10 hours of game time, more than the 8 hours of
        // the longest box.
        Engine.FrameStep = 60;
        var ready = Engine.RunUntil(() => box.State == TimeBoxes.BoxState.ReadyToClaim, 600);
        // Restored before the assertion, so a false result still returns later frames to the usual
        // step.
        Engine.FrameStep = step;
        Assert.True(ready);

        var coins = money.CurrencyAmount(InGameCurrencies.Coins);
        // The reward is read before claiming; afterwards the box is expected to start opening
        // again.
        var reward = box.Reward;
        var claim = Claim(Open(), box);
        Assert.True(claim.activeSelf);
        claim.GetComponent<Button>().onClick.Invoke();
        Engine.RunUntil(() => false, 200);
        Assert.Equal(coins + reward.Currencies[InGameCurrencies.Coins], money.CurrencyAmount(InGameCurrencies.Coins));
        Assert.True(TimeBoxes.Instance.IsTutorialDone);
        Assert.Equal(TimeBoxes.BoxState.Opening, box.State);
    }

    // Each box's reward has a spin; the menu's clock bar turns timeboxes_points_LegBox (15) of them into its first box.
    internal static void TakeTheClockBarsBox()
    {
        var money = MoneyManager.Instance;
        // Sets spins to exactly 15; for example, 4 held become 15 by adding 11. Opening the menu
        // turns them into the box, so the spins drop to 0.
        money.AddCurrency(InGameCurrencies.Spins, 15 - money.CurrencyAmount(InGameCurrencies.Spins));
        Close(Open());
        Assert.Equal(0, money.CurrencyAmount(InGameCurrencies.Spins));
    }

    [Fact]
    public void TheClockBarsBoxComesAtItsSpinsAndOpensFromTheShop()
    {
        Host.StartToMap();
        TakeTheClockBarsBox();
        Assert.Equal(1, Shop.Instance.GetUnopenedAssistantPacksCount(Shop.Box.LegBox));

        var holdings = ShopTests.Holdings();
        ShopTests.OpenBox(ShopTests.OpenShop(), Shop.Box.LegBox);
        Assert.Equal(0, Shop.Instance.GetUnopenedAssistantPacksCount(Shop.Box.LegBox));
        Assert.True(ShopTests.Holdings() > holdings);
    }
}
