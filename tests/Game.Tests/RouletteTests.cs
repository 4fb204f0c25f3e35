using System.Linq;
using Headless;
using UnityEngine;
using Xunit;

public class RouletteTests
{
    // What a reward can add to: coins, spins, xp, stamina, items.
    static int Holdings()
    {
        var money = MoneyManager.Instance;
        return money.CurrencyAmount(InGameCurrencies.Coins) + money.CurrencyAmount(InGameCurrencies.Spins) + RankStorage.Instance.XP
            + StaminaManager.Instance.Stamina + ItemStorage.Instance.AvailableInventory.Sum(i => i.Count);
    }

    // Opens the roulette (the left panel's roulette button, then the quest giver's OK), pulls the lever down as the
    // player's finger does and waits for the wheel to stop on its reward.
    static int Spin(out RouletteMenu menu)
    {
        Host.Field<UnityEngine.UI.Button>(QuestTests.TapQuest(BaseQuestButton.QuestType.Roulette), "buttonOk").onClick.Invoke();
        Engine.RunUntil(() => false, 30);
        menu = Assert.IsType<RouletteMenu>(MenuManager.Instance.CurrentMenu);
        var lever = menu.Lever.GetComponentInChildren<PointerEvents>();
        lever.PointerDown.Invoke(null);
        var pulled = menu;
        // The pointer moves 10 units down each frame until the lever snaps; 300 frames bound the
        // pull.
        Assert.True(Engine.RunUntil(() => { Mouse.Position += Vector3.down * 10; return pulled.Lever.Snapped; }, 300));
        lever.PointerUp.Invoke(null);
        // Read after the release and before the wheel stops: the id of the reward it lands on.
        var id = RouletteManager.Instance.NextWinRewardID;
        Assert.True(Engine.RunUntil(() => pulled.Controller.ReadyToClaim, 1000));
        return id;
    }

    static void Claim(RouletteMenu menu)
    {
        menu.transform.Find("buttonClaim").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Engine.RunUntil(() => false, 200);
    }

    [Fact]
    public void ASpinGivesOneOfTheTwelveRewardsOncePerDay()
    {
        Host.StartToMap();
        var roulette = RouletteManager.Instance;
        // The roulette opens at 6 stars, so whether it is available at the start follows from the
        // stars already earned.
        Assert.Equal(MissionsStorage.Instance.GetTotalEarnedStars() >= 6, roulette.IsFeatureAvailable);
        // param_RouletteUnlockStars (6): two missions won with three stars.
        foreach (var id in MissionsStorage.Instance.Missions.Keys.Take(2).ToArray())
            MissionsStorage.Instance.AddMissionWin(id, 3);
        Assert.True(roulette.IsFeatureAvailable);

        StaminaManager.Instance.Remove(5); // room for a stamina reward
        var before = Holdings();
        var won = Spin(out var menu);
        Assert.InRange(won, 1, 12);
        // Ids run from 1 to 12, so won - 1 indexes the rewards list.
        Assert.Equal(roulette.RewardsConfig.QuestRewardsClone.ElementAt(won - 1).ToString(), menu.Controller.CenterReward.ToString());

        Claim(menu);
        // Every reward adds to at least one holding.
        Assert.True(Holdings() > before);
        // One spin a day: the roulette is closed until the next.
        Assert.False(roulette.IsFeatureAvailable);

        // The next day (the game's clock runs with its frames) the roulette turns again.
        Engine.FrameStep = 3600;
        Assert.True(Engine.RunUntil(() => roulette.IsFeatureAvailable, 30));
    }
}
