using System.Linq;
using Headless;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Stamina spent on going to battle and restored with the game's time, ranks gained with experience, buffs got as rewards.
public class StaminaRankBuffTests
{
    // Taps mission 1 on the map and its battle menu's OK button ("to battle").
    static void GoToBattle()
    {
        MapController.Instance.MapViewer.TapCell(TilesStorage.Instance.CellCollection.GetCellByMission(1));
        Host.Field<Button>(MenuManager.Instance.GetMenu<EnterTheBattleMenu>(), "buttonOk").onClick.Invoke();
    }

    [Fact]
    public void GoingToBattleSpendsStaminaWhichComesBackWithTheGamesTime()
    {
        Host.StartToMap();
        var stamina = StaminaManager.Instance;
        var cost = WebConfigParams.Instance.StaminaSpendBattle;
        // Leaves stamina one short of the battle cost: with 20 and a cost of 5, it removes 16 and
        // leaves 4.
        stamina.Remove(stamina.Stamina - cost + 1);

        GoToBattle();
        Assert.True(MenuManager.Instance.GetMenu<StaminaMenu>().IsShowing);
        // Refused for lack of stamina, the battle spends none.
        Assert.Equal(cost - 1, stamina.Stamina);

        // One point back after StaminaMinutesToGain minutes of the game's time (frames of 10 s here).
        var step = Engine.FrameStep;
        var start = Time.unscaledTime;
        // 10 s per frame, so the 100-frame limit covers 1000 s of the game's time.
        Engine.FrameStep = 10;
        try
        {
            Assert.True(Engine.RunUntil(() => stamina.Stamina == cost, 100));
        }
        finally
        {
            Engine.FrameStep = step;
        }
        // At least the full interval, and at most one 10 s frame beyond it.
        Assert.InRange(Time.unscaledTime - start, WebConfigParams.Instance.StaminaMinutesToGain * 60, WebConfigParams.Instance.StaminaMinutesToGain * 60 + 10);

        GoToBattle();
        // With exactly the cost, going to battle spends it all.
        Assert.Equal(0, stamina.Stamina);
    }

    // Taps OK on the rank menu once the map has presented it and its button has come up.
    static void TakeRankReward()
    {
        Button ok = null;
        // ok is set inside the condition, so after the wait it holds the button that was seen
        // active.
        Assert.True(Engine.RunUntil(() => MenuManager.Instance.GetCurrentMenu(MenuManager.MenuPriority.High) is RankGainedMenu menu
            && (ok = Host.Field<Button>(menu, "buttonOk")).gameObject.activeSelf, 300), "the map did not present the rank menu");
        ok.onClick.Invoke();
    }

    [Fact]
    public void ExperienceGivesTheNextRanksWhoseMenuTheMapPresentsUntilTheirRewardsAreTaken()
    {
        var dataPath = Host.StartToMap();
        var ranks = RankStorage.Instance;
        // One XP short of rank 2.
        ranks.AddXP(ranks.RequiredXP - 1);
        Assert.Equal(1, ranks.PlayerLevel);
        Assert.Null(MenuManager.Instance.GetCurrentMenu(MenuManager.MenuPriority.High));

        // Two ranks gained: the map presents the rank menu, and again at the next start while no reward is taken.
        ranks.AddXP(1);
        // Tops up the XP to what the next rank requires, so rank 2 becomes rank 3.
        ranks.AddXP(ranks.RequiredXP - ranks.XP);
        Assert.Equal(3, ranks.PlayerLevel);
        Assert.True(MenuManager.Instance.GetCurrentMenu(MenuManager.MenuPriority.High) is RankGainedMenu);
        Host.Relaunch(dataPath, () =>
        {
            // Its OK takes rank 2's reward, then it comes again for rank 3's (100 and 200 coins in the config).
            TakeRankReward();
            Assert.True(RankStorage.Instance.NeedTakeReward);
            TakeRankReward();
            Assert.False(RankStorage.Instance.NeedTakeReward);
            // 100 + 200, from a new player's zero coins.
            Assert.Equal(300, MoneyManager.Instance.Coins);
            // False means no high-priority menu came within 100 frames.
            Assert.False(Engine.RunUntil(() => MenuManager.Instance.GetCurrentMenu(MenuManager.MenuPriority.High) != null, 100));

            Host.Relaunch(dataPath, () =>
            {
                // The rewards taken were saved, so no menu comes at this start either.
                Assert.Equal(3, RankStorage.Instance.PlayerLevel);
                Assert.False(Engine.RunUntil(() => MenuManager.Instance.GetCurrentMenu(MenuManager.MenuPriority.High) != null, 100));
            });
        });
    }

    [Fact]
    public void ABuffFromARewardIsKeptAndBuffsOpenWithTheStarsWon()
    {
        var dataPath = Host.StartToMap();
        Assert.False(BuffManager.Instance.IsFeatureAvailable);
        QuestReward.Parse("buff EnhancedTeam 2").Give(false);
        Assert.Equal(2, BuffManager.Instance.GetBuffCount(BuffManager.Type.EnhancedTeam));

        // The buffs open once the missions won give enough stars.
        var stars = 0;
        // Each win gives 3 stars; the loop stops once the stars reach BuffUnlockStars. At 10
        // stars, missions 1 to 4 are won, for 12 stars.
        for (var mission = 1; stars < WebConfigParams.Instance.BuffUnlockStars; mission++)
        {
            // Checked before each win, so the feature is still closed on every win short of the
            // threshold.
            Assert.False(BuffManager.Instance.IsFeatureAvailable);
            MissionsStorage.Instance.AddMissionAttempt(mission);
            MissionsStorage.Instance.AddMissionWin(mission, 3);
            stars += 3;
        }
        Assert.True(BuffManager.Instance.IsFeatureAvailable);
        Host.Relaunch(dataPath, () => Assert.Equal(2, BuffManager.Instance.GetBuffCount(BuffManager.Type.EnhancedTeam)));
    }
}
