using System.Collections.Generic;
using System.Reflection;
using Headless;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BattleTests
{
    // A serialized field of one of the game's objects (the buttons that a screen shows).
    static T Field<T>(object target, string name)
    {
        var type = target.GetType();
        while (type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic) == null)
            type = type.BaseType;
        return (T)type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    // The log's exceptions and errors from now on (a warning that hides an exception counts).
    static List<string> Faults()
    {
        var faults = new List<string>();
        Application.logMessageReceived += (text, stack, type) =>
        {
            if (type == LogType.Exception || type == LogType.Error || type == LogType.Assert || (type == LogType.Warning && text.Contains("Exception")))
                faults.Add(text);
        };
        return faults;
    }

    // Taps the mission's cell on the map and the OK button of the battle menu that opens, as a player does, and runs the
    // battle's first frame.
    static GameController EnterBattle(int missionId)
    {
        MapController.Instance.MapViewer.TapCell(TilesStorage.Instance.CellCollection.GetCellByMission(missionId));
        var menu = Assert.IsType<EnterTheBattleMenu>(MenuManager.Instance.CurrentMenu);
        Assert.True(Engine.RunUntil(() => menu.IsShowing, 100));
        Field<Button>(menu, "buttonOk").onClick.Invoke();
        Assert.True(Engine.RunUntil(() => GameController.Instance != null, 100), "the battle did not load");
        Engine.RunFrame();
        return GameController.Instance;
    }

    static Button HireButton(GameController game, CreatureTemplate.CreatureType unit)
    {
        return Field<Button>(game.CanvasHudBattle.UnitsPanel.FindButton(unit), "button");
    }

    // Plays the battle as a player until the map is back: taps the screen while the driver talks (the battle waits), and
    // hires the first unit of the panel whenever its card can be bought, if hire.
    static void PlayToMap(bool hire, int maxFrames)
    {
        var button = HireButton(GameController.Instance, System.Linq.Enumerable.First(UnitsManager.Instance.UnitsSelectedForBattle));
        Assert.True(Engine.RunUntil(() =>
        {
            var game = GameController.Instance;
            if (game == null)
                return Host.MapLoaded();
            if (game.IsBattlePaused)
                Engine.Tap(Vector2.zero);
            else if (hire && button.interactable)
                button.onClick.Invoke();
            return false;
        }, maxFrames), "the battle did not end on the map");
    }

    [Fact]
    public void AMissionTappedOnTheMapIsWonByHiredUnitsAndGivesItsReward()
    {
        Host.StartToMap();
        var faults = Faults();
        var coins = MoneyManager.Instance.Coins;
        var stamina = StaminaManager.Instance.Stamina;

        var game = EnterBattle(1);
        Assert.Equal(stamina - WebConfigParams.Instance.StaminaSpendBattle, StaminaManager.Instance.Stamina);
        var won = false;
        game.BattleEnded += () => won = game.BattleState == GameController.BattleStateEnum.LeftTeamWon;
        PlayToMap(true, 3000);

        var result = MissionsStorage.Instance.GetMissionData(1);
        Assert.True(won);
        Assert.Equal((1, 0, 1), (result.Wins, result.Losses, result.Attempts));
        Assert.InRange(result.Stars, 1, MissionsStorage.MaxStarsPerMission);
        Assert.Equal(coins + MissionsStorage.Instance.GetMission(1).Reward.Currencies[InGameCurrencies.Coins], MoneyManager.Instance.Coins);
        Assert.Empty(faults);
    }
}
