using System;
using System.Linq;
using Headless;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The weekly event, with the events server's fake (the settings' default): its button on the map's right panel, its
// menu with the leaderboard, and its battles, from their start to their end menu.
public class WeeklyEventTests
{
    static BaseQuestButton EventButton()
    {
        var shown = Host.Field<ScrollRect>(MapController.Instance.QuestsPanels[1], "scrollRect").content;
        return shown.GetComponentsInChildren<BaseQuestButton>().FirstOrDefault(b => b.Type == BaseQuestButton.QuestType.WeeklyEvent);
    }

    // The events run on the device's clock: the game's time runs on, five seconds a frame, until the condition holds.
    static bool RunOnUntil(Func<bool> condition, int frames)
    {
        var step = Engine.FrameStep;
        // The FrameStep is restored in finally, so a throwing condition does not leave the clock
        // fast.
        Engine.FrameStep = 5f;
        try
        {
            return Engine.RunUntil(condition, frames);
        }
        finally
        {
            Engine.FrameStep = step;
        }
    }

    // An event is on about 7/8 of the time: outside one, or in its last half hour, time runs on to the next (of the given type,
    // the events taking turns), so that a battle ends while it is on, and each launch of a test meets the same event.
    static void WaitForActiveEvent(WeeklyEventManager.EventTypes? type = null)
    {
        var data = WeeklyEventManager.Instance.EventData;
        // At 5 seconds a frame, 5000 frames are about 6.9 hours of game time.
        Assert.True(RunOnUntil(() => data.EventState == WeeklyEventData.EventStates.Active && WeeklyEventManager.Instance.ActiveEvent != null
            && (type == null || data.EventType == type)
            && data.TimeToGetRewardNotification - ConfigAndDateLoader.Instance.NTPBasedDate > TimeSpan.FromMinutes(30), 5000));
    }

    // The event opens at 3 stars: the first mission won with 3 (as the battle's end records it, its battle tutorial passed;
    // the next battle's, the barrel's, not yet), then the map again, where the rest of the test runs once an event is on.
    static void UnlockEvent(string path, Action rest)
    {
        MissionsStorage.Instance.AddMissionWin(1, 3);
        // The barrel's tutorial is left undone so that the campaign battle of the first test
        // starts it.
        TutorialStorage.Instance.UpdateTutorial("TutorialStep1", 0);
        // The rest runs only after the relaunch, on the stored stars and tutorial.
        Host.Relaunch(path, rest);
    }

    static CommonMenu OpenEvent()
    {
        // The button comes only once the event's data is in, so this waits for it.
        Assert.True(Engine.RunUntil(() => EventButton() != null, 100));
        EventButton().Button.onClick.Invoke();
        var menu = MenuManager.Instance.CurrentMenu;
        Assert.Equal("WeeklyEventMenu", menu.GetType().Name);
        Engine.RunUntil(() => false, 60);
        return menu;
    }

    static Button StartButton(CommonMenu menu, string name)
    {
        return Host.Field<Button>(Host.Field<WeeklyEventBottomPanel>(menu, "bottomPanel"), name);
    }

    // The player's row of the menu's leaderboard: his best and total.
    static string MyRow(CommonMenu menu)
    {
        var me = Host.Field<WeeklyEventPanel>(Host.Field<MonoBehaviour>(menu, "panels"), "panelMe");
        return Host.Field<TextV2>(me, "bestText").text + " " + Host.Field<TextV2>(me, "totalText").text;
    }

    // Plays the event's battle as a player, hiring the first unit of the panel in its first seconds (and tapping the
    // driver's talk away), until the bus falls and the end menu has shown its count; its OK then opens the event's menu
    // on the map. The count. The battle starts from one seed of the generator: the frames that the loads before it take follow
    // the machine's clock (files and web requests), and a battle of the same event can otherwise run out of its frames.
    static string PlayToEndMenu(float hiringSeconds)
    {
        // A fixed seed makes each battle of the same event run alike.
        UnityEngine.Random.InitState(2);
        var game = GameController.Instance;
        // The first unit selected for the battle is the one hired.
        var hire = Host.Field<Button>(game.CanvasHudBattle.UnitsPanel.FindButton(UnitsManager.Instance.UnitsSelectedForBattle.First()), "button");
        var hiringEnds = Time.time + hiringSeconds;
        WeeklyBattleMenu end = null;
        Assert.True(Engine.RunUntil(() =>
        {
            // A paused battle is the driver's talk; a tap sends it away before hiring goes on.
            if (game.IsBattlePaused)
                Mouse.Tap(Vector2.zero);
            else if (Time.time < hiringEnds && hire.isActiveAndEnabled && hire.interactable)
                hire.onClick.Invoke();
            end = MenuManager.Instance.CurrentMenu as WeeklyBattleMenu;
            // The OK button's full alpha marks the end of the count, so the counter is read only
            // then.
            return end != null && Host.Field<CanvasGroup>(end, "okButtonCanvasGroup").alpha == 1f;
        }, 12000), "the battle did not end on its end menu");
        // The count is read before OK, which leaves this menu.
        var count = Host.Field<TextV2>(end, "counter").text;
        Host.Field<Button>(end, "okButton").onClick.Invoke();
        Assert.True(Engine.RunUntil(Host.MapLoaded, 300), "the map did not load");
        Assert.Equal("WeeklyEventMenu", MenuManager.Instance.CurrentMenu.GetType().Name);
        Engine.RunUntil(() => false, 60);
        return count;
    }

    [Fact]
    public void TheEventOpensAtItsStarsAndItsBattleStartedFreeFromItsMenuCountsItsKillsOnItsLeaderboard()
    {
        var path = Host.StartToMap();
        // Before the stars, the button must not come within 100 frames.
        Assert.False(Engine.RunUntil(() => EventButton() != null, 100));
        UnlockEvent(path, () =>
        {
            // A campaign battle first, in the same launch: the barrel's tutorial starts in it; lost, it goes back to the map.
            var campaign = BattleTests.EnterBattle(1);
            Assert.IsType<TutorialBarrel>(TutorialManager.ActivatedTutorialStepOnAwake);
            Host.Field<Button>(BattleTests.LoseTheBattle(campaign), "buttonMap").onClick.Invoke();
            Assert.True(Engine.RunUntil(Host.MapLoaded, 300));

            WaitForActiveEvent();
            // Faults are collected from here on and must stay empty at the end.
            var faults = BattleTests.Faults();
            var menu = OpenEvent();
            Assert.StartsWith("Time left: ", Host.Field<TextV2>(menu, "timerText").text);
            // With no attempt yet, the menu shows its info panel; after one it hides it, as the
            // second test checks.
            Assert.True(Host.Field<GameObject>(menu, "infoPanel").activeSelf);
            Assert.False(StartButton(menu, "paidStartButton").gameObject.activeSelf);
            StartButton(menu, "freeStartButton").onClick.Invoke();

            // The battle of the event that is on (WallMart, Rage or CornFarm, in turn), on its own ground, with the tutorial's
            // state of a battle that has none.
            var type = WeeklyEventManager.Instance.ActiveEvent.EventType.ToString();
            Assert.True(Engine.RunUntil(() => GameController.Instance != null, 100));
            Assert.Equal(type, GameController.Settings.Mode.ToString());
            Assert.Null(TutorialManager.ActivatedTutorialStepOnAwake);
            // The event's battle starts with no coins.
            Assert.Equal(0, MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins));
            var kills = PlayToEndMenu(60f);

            Assert.True(int.Parse(kills) > 0);
            // After a single attempt the best and the total are both its kills.
            Assert.Equal(kills + " " + kills, MyRow(MenuManager.Instance.CurrentMenu));
            // The player is the event's only one, so the global count is his kills.
            Assert.Equal(kills, Host.Field<TextV2>(MenuManager.Instance.CurrentMenu, "globalKillsCounter").text);
            Assert.Empty(faults);
        });
    }

    // CornFarm's battle: the bandits come out of their base to fight the player's units, and some of his fall to them. The events
    // server keeps the player's attempts and best over a relaunch, as his total: his row stays on the leaderboard. When the event
    // has ended, its menu gives him the reward of his place: its OK pays it.
    [Fact]
    public void ThePlayersAttemptsAreKeptOverARelaunchAndTheEndedEventRewardsHisPlace()
    {
        var path = Host.StartToMap();
        UnlockEvent(path, () =>
        {
            WaitForActiveEvent(WeeklyEventManager.EventTypes.CornFarm);
            StartButton(OpenEvent(), "freeStartButton").onClick.Invoke();
            Assert.True(Engine.RunUntil(() => GameController.Instance != null, 100));
            var fallenToBandits = 0;
            // Left is the player's team and Right the bandits', so this counts his units killed by
            // them.
            Events.Instance.UnitKilled += u => { if (u.Team == UnitTeam.Left && u.FatalDamageDealerTeam == UnitTeam.Right) fallenToBandits++; };
            var kills = PlayToEndMenu(60f);
            Assert.True(int.Parse(kills) > 0);
            Assert.True(fallenToBandits > 0, "no unit of the player fell to the bandits");
            // One battle is one attempt.
            Assert.Equal(1, WeeklyEventManager.Instance.Me.Attempt);

            Host.Relaunch(path, () =>
            {
                WaitForActiveEvent(WeeklyEventManager.EventTypes.CornFarm);
                var faults = BattleTests.Faults();
                var menu = OpenEvent();
                Assert.Equal(1, WeeklyEventManager.Instance.Me.Attempt);
                Assert.False(Host.Field<GameObject>(menu, "infoPanel").activeSelf);
                Assert.Equal(kills + " " + kills, MyRow(menu));

                // At 5 seconds a frame, 2000 frames are about 2.8 hours of game time.
                Assert.True(RunOnUntil(() => WeeklyEventManager.Instance.EventData.EventState != WeeklyEventData.EventStates.Active, 2000));
                // The menu is closed and opened again so that it meets the ended event and shows
                // the reward.
                menu.FullscreenCloseButtonClicked.Invoke();
                Engine.RunUntil(() => false, 30);

                // The only player of the event is first: its reward is the first place's.
                var coins = MoneyManager.Instance.Coins;
                OpenEvent();
                var reward = Assert.IsType<WeeklyEventRewardMenu>(MenuManager.Instance.CurrentMenu);
                Host.Field<Button>(reward, "buttonOk").onClick.Invoke();
                Assert.Equal(coins + WeeklyEventManager.EventRewards.GetReward(1).Currencies[InGameCurrencies.Coins], MoneyManager.Instance.Coins);
                // Once paid, the reward menu is not to be shown again.
                Assert.False(WeeklyEventManager.Instance.NeedShowRewardMenu);
                Assert.Empty(faults);
            });
        });
    }
}
