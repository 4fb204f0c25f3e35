using System.Collections.Generic;
using System.Linq;
using Headless;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class BattleTests
{
    // The log's exceptions and errors from now on (a warning that hides an exception counts).
    static List<string> Faults()
    {
        var faults = new List<string>();
        Application.logMessageReceived += (text, stack, type) =>
        {
            if (type == LogType.Exception || type == LogType.Error || type == LogType.Assert || (type == LogType.Warning && text.Contains("Exception")))
                faults.Add(text + "\n" + stack);
        };
        return faults;
    }

    // Taps the mission's cell on the map (again, while the map moves) and the OK button of the battle menu that opens, as a
    // player does, and runs the battle's first frame.
    static GameController EnterBattle(int missionId)
    {
        EnterTheBattleMenu menu = null;
        Assert.True(Engine.RunUntil(() =>
        {
            MapController.Instance.MapViewer.TapCell(TilesStorage.Instance.CellCollection.GetCellByMission(missionId));
            menu = MenuManager.Instance.CurrentMenu as EnterTheBattleMenu;
            return menu != null && menu.IsShowing;
        }, 300), "the mission's menu did not open");
        Host.Field<Button>(menu, "buttonOk").onClick.Invoke();
        Assert.True(Engine.RunUntil(() => GameController.Instance != null, 100), "the battle did not load");
        Engine.RunFrame();
        return GameController.Instance;
    }

    static Button HireButton(GameController game, CreatureTemplate.CreatureType unit)
    {
        return Host.Field<Button>(game.CanvasHudBattle.UnitsPanel.FindButton(unit), "button");
    }

    // Whether the player can press the button: shown and not dimmed.
    static bool Pressable(Button button)
    {
        return button.isActiveAndEnabled && button.interactable;
    }

    // The screen point whose touch the battle reads as the road's point (x, z) (ScreenUtils maps a touch linearly).
    static Vector2 TouchAt(Camera camera, float x, float z)
    {
        Vector3 Road(Vector2 touch)
        {
            ScreenUtils.TouchPointToBattlePoint(camera, touch, true, out _, out var point, 0f, 0f, 0f);
            return point;
        }
        Vector3 origin = Road(Vector2.zero), right = Road(Vector2.right) - origin, up = Road(Vector2.up) - origin;
        return new Vector2((x - origin.x) / right.x, (z - origin.z) / up.z);
    }

    // While the driver talks the battle waits: a tap of the screen ends his talk. Whether the battle waits.
    static bool TapIfPaused(GameController game)
    {
        if (game.IsBattlePaused)
            Mouse.Tap(Vector2.zero);
        return game.IsBattlePaused;
    }

    // Plays the battle as a player until the map is back, hiring the first unit of the panel whenever its card can be bought.
    static void PlayToMap()
    {
        var button = HireButton(GameController.Instance, UnitsManager.Instance.UnitsSelectedForBattle.First());
        Assert.True(Engine.RunUntil(() =>
        {
            var game = GameController.Instance;
            if (game == null)
                return Host.MapLoaded();
            if (!TapIfPaused(game) && Pressable(button))
                button.onClick.Invoke();
            return false;
        }, 3000), "the battle did not end on the map");
    }

    // A new player's first battle (its tutorial's): the first mission, won.
    static void WinTheFirstBattle()
    {
        Host.StartToMap();
        EnterBattle(1);
        PlayToMap();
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
        PlayToMap();

        var result = MissionsStorage.Instance.GetMissionData(1);
        Assert.True(won);
        Assert.Equal((1, 0, 1), (result.Wins, result.Losses, result.Attempts));
        Assert.InRange(result.Stars, 1, MissionsStorage.MaxStarsPerMission);
        Assert.Equal(coins + MissionsStorage.Instance.GetMission(1).Reward.Currencies[InGameCurrencies.Coins], MoneyManager.Instance.Coins);
        Assert.Empty(faults);
    }

    [Fact]
    public void AUnitIsNotHiredOnItsCooldownOrShortOfWater()
    {
        Host.StartToMap();
        var game = EnterBattle(1);
        var naked = CreatureTemplate.CreatureType.h_naked;
        var button = HireButton(game, naked);
        var water = game.LeftTeam.WaterManager.Water;
        var cost = UnitsManager.Instance.GetUnitCost(naked).Amount;
        var hires = 0;
        Events.Instance.UnitHired += unit => hires++;

        // A second click on the cooldown that the first starts hires nobody; hiring on, the water runs short.
        Assert.True(Engine.RunUntil(() =>
        {
            if (!TapIfPaused(game) && Pressable(button))
            {
                var before = (hires, water.Resource);
                button.onClick.Invoke();
                button.onClick.Invoke();
                Assert.Equal((before.hires + 1, before.Resource - cost), (hires, water.Resource));
            }
            return !game.IsBattlePaused && !game.CooldownManager.IsOnCooldown(naked) && water.Resource < cost;
        }, 600));

        var left = (hires, water.Resource);
        Assert.False(button.interactable);
        button.onClick.Invoke();
        Assert.Equal(left, (hires, water.Resource));
    }

    [Fact]
    public void ABattleLostRecordsALossAndTheDefeatMenuGoesBackToTheMap()
    {
        WinTheFirstBattle();
        var faults = Faults();

        // The player hires nobody: the zombies walk up to the bus and break it (a slower device's frames, to be quick).
        var game = EnterBattle(1);
        Engine.FrameStep = 0.1f;
        DefeatMenu defeat = null;
        Assert.True(Engine.RunUntil(() =>
        {
            TapIfPaused(game);
            defeat = MenuManager.Instance.CurrentMenu as DefeatMenu;
            return defeat != null && defeat.IsShowing;
        }, 5000), "the bus did not fall");
        Assert.Equal(GameController.BattleStateEnum.RightTeamWon, game.BattleState);
        Host.Field<Button>(defeat, "buttonMap").onClick.Invoke();
        Assert.True(Engine.RunUntil(Host.MapLoaded, 300));

        var result = MissionsStorage.Instance.GetMissionData(1);
        Assert.Equal((1, 1, 2), (result.Wins, result.Losses, result.Attempts));
        Assert.Empty(faults);
    }

    [Fact]
    public void ABarrelDroppedOnAZombieFallsOnItAndStandsOnTheRoad()
    {
        WinTheFirstBattle();
        var faults = Faults();

        // The second battle: the driver shows the barrel; the player taps its card, then the road at the zombie.
        var game = EnterBattle(1);
        var card = game.CanvasHudBattle.UnitsPanel.FindButton(CreatureTemplate.CreatureType.item_barrel);
        var killed = 0;
        Events.Instance.ZombieKilledByBarrel += () => killed++;
        Assert.True(Engine.RunUntil(() =>
        {
            return !TapIfPaused(game) && !TutorialManager.IsTutorialUIActive && card.CanBuyCard();
        }, 600));
        var zombie = game.UnitRegister.RightUnits.Where(u => u.Type == UnitType.Zombie).OrderBy(u => u.XYZ.x).First();
        var water = game.LeftTeam.WaterManager.Water.Resource;
        var press = new PointerEventData(EventSystem.current);
        ((IPointerEnterHandler)card).OnPointerEnter(press);
        ((IPointerDownHandler)card).OnPointerDown(press);
        ((IPointerUpHandler)card).OnPointerUp(press);
        Mouse.Tap(TouchAt(game.MainCamera, zombie.XYZ.x, zombie.XYZ.z));
        Assert.True(Engine.RunUntil(() => game.UnitRegister.LeftUnits.Any(u => u is BarrelBehaviour), 100), "no barrel stands");
        Assert.True(killed > 0, "the barrel killed nobody");

        Assert.True(zombie.IsDead);
        Assert.True(game.LeftTeam.WaterManager.Water.Resource < water);
        var barrel = Assert.Single(game.UnitRegister.LeftUnits, u => u is BarrelBehaviour);
        Assert.InRange(barrel.XYZ.x, zombie.XYZ.x - 10f, zombie.XYZ.x + 10f);
        Assert.Empty(faults);
    }

    [Fact]
    public void TheFirstMissionsTutorialPausesForTheDriverUntilTapped()
    {
        Host.StartToMap();
        var game = EnterBattle(1);
        var driver = game.CanvasHudBattle.DriverMenu.Driver.gameObject;
        var units = game.CanvasHudBattle.UnitsPanel.gameObject;
        var zombie = Assert.Single(game.UnitRegister.RightUnits, u => u.Type == UnitType.Zombie);
        var zombieX = zombie.XYZ.x;

        // The driver walks out of the bus and talks: the battle waits, the hire panel hidden, until a tap.
        Assert.True(Engine.RunUntil(() => game.IsBattlePaused, 600));
        Assert.True(driver.activeSelf);
        Assert.False(units.activeSelf);
        Assert.True(Engine.RunUntil(() => !TapIfPaused(game), 100));
        Assert.True(units.activeSelf && game.CanvasHudBattle.TutorialArrowHireUnit.gameObject.activeSelf);

        // The tutorial's zombie waits for the first unit; once hired, the driver talks of the water, then the step is done.
        Engine.RunUntil(() => false, 100);
        Assert.Equal(zombieX, zombie.XYZ.x);
        Assert.False(TutorialStorage.Instance.IsTutorialPassed("TutorialStep1"));
        HireButton(game, CreatureTemplate.CreatureType.h_naked).onClick.Invoke();
        Assert.True(Engine.RunUntil(() => game.IsBattlePaused, 300));
        Assert.True(driver.activeSelf && MenuManager.Instance.WaterBar.gameObject.activeSelf);
        Assert.True(Engine.RunUntil(() => !TapIfPaused(game), 100));
        Assert.True(TutorialStorage.Instance.IsTutorialPassed("TutorialStep1"));
        Assert.True(Engine.RunUntil(() => zombie.XYZ.x < zombieX, 600), "the zombie did not walk");
    }
}
