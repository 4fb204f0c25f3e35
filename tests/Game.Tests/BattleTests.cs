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
    internal static List<string> Faults()
    {
        var faults = new List<string>();
        // The handler is never removed, so the list keeps growing for the rest of the run. Read it
        // at the end of the test that made it.
        Application.logMessageReceived += (text, stack, type) =>
        {
            // Failed asserts count as errors too.
            if (type == LogType.Exception || type == LogType.Error || type == LogType.Assert || (type == LogType.Warning && text.Contains("Exception")))
                faults.Add(text + "\n" + stack);
        };
        return faults;
    }

    // Taps the mission's cell on the map (again, while the map moves) and the OK button of the battle menu that opens, as a
    // player does, and runs the battle's first frame.
    internal static GameController EnterBattle(int missionId)
    {
        EnterTheBattleMenu menu = null;
        Assert.True(Engine.RunUntil(() =>
        {
            // The tap is repeated every frame, because a tap while the map scrolls may open no
            // menu.
            MapController.Instance.MapViewer.TapCell(TilesStorage.Instance.CellCollection.GetCellByMission(missionId));
            menu = MenuManager.Instance.CurrentMenu as EnterTheBattleMenu;
            return menu != null && menu.IsShowing;
        }, 300), "the mission's menu did not open");
        // The OK button is a private field, read by name.
        Host.Field<Button>(menu, "buttonOk").onClick.Invoke();
        Assert.True(Engine.RunUntil(() => GameController.Instance != null, 100), "the battle did not load");
        // One frame lets the battle's start-up code run before the caller looks at it.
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
        // isActiveAndEnabled is false while the tutorial hides the hire panel.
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
        // Three sample touches give the linear map's origin and its scale per screen pixel. Only
        // right.x and up.z are used, so screen x is taken to move only the road's x, and screen y
        // only its z. For example, with origin.x = -500 and right.x = 2, road x 100 becomes screen
        // x 300.
        Vector3 origin = Road(Vector2.zero), right = Road(Vector2.right) - origin, up = Road(Vector2.up) - origin;
        return new Vector2((x - origin.x) / right.x, (z - origin.z) / up.z);
    }

    // Drops a battle item as a player does: taps its card, then the road at the point.
    static void Drop(GameController game, CommonHireButton card, Vector3 at)
    {
        // Enter, down and up, in that order, as a real press delivers them, select the card before
        // the road is tapped.
        var press = new PointerEventData(EventSystem.current);
        ((IPointerEnterHandler)card).OnPointerEnter(press);
        ((IPointerDownHandler)card).OnPointerDown(press);
        ((IPointerUpHandler)card).OnPointerUp(press);
        Mouse.Tap(TouchAt(game.MainCamera, at.x, at.z));
    }

    // While the driver talks the battle waits: a tap of the screen ends his talk. Whether the battle waits.
    static bool TapIfPaused(GameController game)
    {
        if (game.IsBattlePaused)
            Mouse.Tap(Vector2.zero);
        // Read again after the tap, so a pause the tap already ended returns false.
        return game.IsBattlePaused;
    }

    // Plays the battle as a player until the map is back, hiring the first unit of the panel whenever its card can be bought.
    static void PlayToMap()
    {
        // The button is looked up once; the same object serves the whole battle.
        var button = HireButton(GameController.Instance, UnitsManager.Instance.UnitsSelectedForBattle.First());
        Assert.True(Engine.RunUntil(() =>
        {
            var game = GameController.Instance;
            // GameController.Instance is null once the battle scene is gone, and only then is the
            // map awaited.
            if (game == null)
                return Host.MapLoaded();
            // No hire is attempted while the battle is paused for the driver.
            if (!TapIfPaused(game) && Pressable(button))
                button.onClick.Invoke();
            return false;
        }, 3000), "the battle did not end on the map");
    }

    // The player hires nobody: the zombies walk up to the bus and break it (a slower device's frames, to be quick). The
    // defeat menu.
    internal static DefeatMenu LoseTheBattle(GameController game)
    {
        var step = Engine.FrameStep;
        // At 0.1 s per frame, a battle that would last thousands of frames fits in the 5000-frame
        // limit. The previous step is restored after the defeat menu shows.
        Engine.FrameStep = 0.1f;
        DefeatMenu defeat = null;
        Assert.True(Engine.RunUntil(() =>
        {
            TapIfPaused(game);
            defeat = MenuManager.Instance.CurrentMenu as DefeatMenu;
            return defeat != null && defeat.IsShowing;
        }, 5000), "the bus did not fall");
        Engine.FrameStep = step;
        return defeat;
    }

    // A new player's first battle (its tutorial's): the first mission, won. The device's folder.
    internal static string WinTheFirstBattle()
    {
        var dataPath = Host.StartToMap();
        EnterBattle(1);
        PlayToMap();
        return dataPath;
    }

    [Fact]
    public void AMissionTappedOnTheMapIsWonByHiredUnitsAndGivesItsReward()
    {
        Host.StartToMap();
        var faults = Faults();
        var coins = MoneyManager.Instance.Coins;
        var stamina = StaminaManager.Instance.Stamina;

        var game = EnterBattle(1);
        // Stamina is spent once, on entering the battle.
        Assert.Equal(stamina - WebConfigParams.Instance.StaminaSpendBattle, StaminaManager.Instance.Stamina);
        var won = false;
        // The state is captured at the moment the battle ends, before the scene unloads.
        game.BattleEnded += () => won = game.BattleState == GameController.BattleStateEnum.LeftTeamWon;
        PlayToMap();

        var result = MissionsStorage.Instance.GetMissionData(1);
        Assert.True(won);
        Assert.Equal((1, 0, 1), (result.Wins, result.Losses, result.Attempts));
        Assert.InRange(result.Stars, 1, MissionsStorage.MaxStarsPerMission);
        // The coins rise by exactly the mission's coin reward.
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
                // Two clicks in one frame hire once and take the cost once, because the first
                // click starts the cooldown.
                var before = (hires, water.Resource);
                button.onClick.Invoke();
                button.onClick.Invoke();
                Assert.Equal((before.hires + 1, before.Resource - cost), (hires, water.Resource));
            }
            // This ends only when neither the pause nor the cooldown blocks the button, so water
            // is the only reason left.
            return !game.IsBattlePaused && !game.CooldownManager.IsOnCooldown(naked) && water.Resource < cost;
        }, 600));

        var left = (hires, water.Resource);
        Assert.False(button.interactable);
        // Button.onClick.Invoke calls listeners even on a non-interactable button, so the hire
        // handler itself has to refuse.
        button.onClick.Invoke();
        Assert.Equal(left, (hires, water.Resource));
    }

    [Fact]
    public void ABattleLostRecordsALossAndTheDefeatMenuGoesBackToTheMap()
    {
        // After one win, mission 1's record here becomes 1 win, 1 loss and 2 attempts.
        WinTheFirstBattle();
        var faults = Faults();

        var game = EnterBattle(1);
        var defeat = LoseTheBattle(game);
        Assert.Equal(GameController.BattleStateEnum.RightTeamWon, game.BattleState);
        // The broken bus burns and smokes (at each of its two damage levels).
        Assert.Equal(2, Object.FindObjectsOfType<FxBlackSmoke>().Count(s => s.IsPlaying));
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
            // The card is used only after the driver's talk and the tutorial overlay are gone.
            return !TapIfPaused(game) && !TutorialManager.IsTutorialUIActive && card.CanBuyCard();
        }, 600));
        // Zombies walk toward lower x, so the smallest x is the front zombie, nearest the bus.
        var zombie = game.UnitRegister.RightUnits.Where(u => u.Type == UnitType.Zombie).OrderBy(u => u.XYZ.x).First();
        var water = game.LeftTeam.WaterManager.Water.Resource;
        Drop(game, card, zombie.XYZ);
        // A dropped barrel joins the left team's units.
        Assert.True(Engine.RunUntil(() => game.UnitRegister.LeftUnits.Any(u => u is BarrelBehaviour), 100), "no barrel stands");
        Assert.True(killed > 0, "the barrel killed nobody");

        Assert.True(zombie.IsDead);
        Assert.True(game.LeftTeam.WaterManager.Water.Resource < water);
        var barrel = Assert.Single(game.UnitRegister.LeftUnits, u => u is BarrelBehaviour);
        // The barrel stands within 10 units of the zombie it fell on.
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
        // The first mission's tutorial has exactly one zombie.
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
        // After 100 frames the zombie has not moved from where it stood.
        Assert.Equal(zombieX, zombie.XYZ.x);
        Assert.False(TutorialStorage.Instance.IsTutorialPassed("TutorialStep1"));
        HireButton(game, CreatureTemplate.CreatureType.h_naked).onClick.Invoke();
        Assert.True(Engine.RunUntil(() => game.IsBattlePaused, 300));
        Assert.True(driver.activeSelf && MenuManager.Instance.WaterBar.gameObject.activeSelf);
        Assert.True(Engine.RunUntil(() => !TapIfPaused(game), 100));
        // The step counts as passed only after the second talk, the one about water, is tapped
        // away.
        Assert.True(TutorialStorage.Instance.IsTutorialPassed("TutorialStep1"));
        Assert.True(Engine.RunUntil(() => zombie.XYZ.x < zombieX, 600), "the zombie did not walk");
    }

    [Fact]
    public void InTheRainOfTheThirdMissionAMolotovBurnsNitrogenFreezesAMedkitHealsAndATurretShoots()
    {
        // The player won the first battle, reached the top rank (whose units are the battle items) and 3 stars.
        var dataPath = WinTheFirstBattle();
        RankStorage.Instance.AddXP(RankStorage.Instance.MaxXP);
        // The three stars on mission 2 go with the top rank. Relaunch then starts from the saved
        // data in dataPath.
        MissionsStorage.Instance.AddMissionWin(2, MissionsStorage.MaxStarsPerMission);
        Host.Relaunch(dataPath, () =>
        {
            var faults = Faults();
            var game = EnterBattle(3);
            Assert.True(RainEffect.Active && Host.Field<ParticleSystem>(Object.FindObjectOfType<FxRain>(), "rain").isPlaying);
            var hits = new List<(ICommonBehaviour dealer, ICommonBehaviour target, DamageType type)>();
            game.UnitRegister.UnitWasAttacked += (dealer, target, damage, type, x, options) => hits.Add((dealer, target, type));

            // Drops the item on the unit that on() finds once its card can be bought (or on the road that far before it).
            var used = new List<CreatureTemplate.CreatureType>();
            game.CanvasHudBattle.UnitsPanel.UnitHired += used.Add;
            ICommonBehaviour Use(CreatureTemplate.CreatureType item, System.Func<ICommonBehaviour> on, float before = 0f)
            {
                var card = game.CanvasHudBattle.UnitsPanel.FindButton(item);
                ICommonBehaviour target = null;
                // on() runs only once the card can be bought, because of short-circuit evaluation,
                // so the target is chosen at the moment of the drop.
                Assert.True(Engine.RunUntil(() => !TapIfPaused(game) && !TutorialManager.IsTutorialUIActive && card.CanBuyCard() && (target = on()) != null, 3000));
                // The offset moves the drop toward the bus, in front of the target.
                Drop(game, card, target.XYZ + Vector3.left * before);
                // Removing the item consumes its hire event, so a later use of the same item needs
                // a new one.
                Assert.True(Engine.RunUntil(() => used.Remove(item), 10), item + " was not dropped");
                return target;
            }
            // Frozen, burning and dead zombies are skipped, so each item gets a zombie no other
            // item has touched yet.
            ICommonBehaviour Zombie() => game.UnitRegister.RightUnits.OrderBy(u => u.XYZ.x).FirstOrDefault(u => u.Type == UnitType.Zombie && !u.IsDead && !u.IsFrozen && !game.FireManager.IsTargetBurning(u));

            // This second battle's tutorial shows the barrel first. A molotov sets a zombie on fire, nitrogen freezes another.
            Use(CreatureTemplate.CreatureType.item_barrel, Zombie);
            var burning = Use(CreatureTemplate.CreatureType.item_molotov, Zombie);
            Assert.True(Engine.RunUntil(() => game.FireManager.IsTargetBurning(burning), 30));
            var frozen = Use(CreatureTemplate.CreatureType.item_nitrogen, Zombie);
            Assert.True(Engine.RunUntil(() => frozen.IsFrozen, 30));
            // Freezing shows as a move speed below the animation's speed.
            Assert.True(frozen.Creature.Speed.MoverSpeed < frozen.Creature.Speed.AnimatorMovePPS);
            // Burn damage has no dealer.
            Assert.True(Engine.RunUntil(() => hits.Contains((null, burning, DamageType.Fire)), 60));

            // A medkit dropped by a unit wounded in a fight heals it.
            var naked = HireButton(game, CreatureTemplate.CreatureType.h_naked);
            Assert.True(Engine.RunUntil(() => !TapIfPaused(game) && Pressable(naked), 600));
            naked.onClick.Invoke();
            // The medkit waits for a living human below 90% of its health.
            var wounded = Use(CreatureTemplate.CreatureType.item_medkit, () => game.UnitRegister.LeftUnits.FirstOrDefault(u => u.Type == UnitType.Human && !u.IsDead && u.Creature.HealthPoints.CurrentInPercent < 90f));
            var health = wounded.Creature.HealthPoints.Current;
            Assert.True(Engine.RunUntil(() => wounded.Creature.HealthPoints.Current > health, 60));

            // A turret put down before the zombies shoots them.
            Use(CreatureTemplate.CreatureType.item_turret, Zombie, 100f);
            Assert.True(Engine.RunUntil(() => hits.Any(h => h.dealer is TurretBehaviour), 300));
            Assert.Empty(faults);
        });
    }

    [Fact]
    public void ABuffTappedInBattleStrengthensTheTeamAndOneRunsAtATime()
    {
        // The clock bar's box, opened in the shop: a chest gives the team's buff, which flies to the map's buffs button.
        Host.StartToMap();
        var faults = Faults();
        TimeBoxesTests.TakeTheClockBarsBox();
        var shop = ShopTests.OpenShop();
        ShopTests.OpenBox(shop, Shop.Box.LegBox);
        // The box's chest gives exactly one EnhancedTeam buff.
        Assert.Equal(1, BuffManager.Instance.GetBuffCount(BuffManager.Type.EnhancedTeam));
        shop.FullscreenCloseButtonClicked.Invoke();
        QuestReward.Parse("buff EnergyDrink 1").Give(false);
        var game = EnterBattle(1);
        var naked = HireButton(game, CreatureTemplate.CreatureType.h_naked);
        Assert.True(Engine.RunUntil(() => !TapIfPaused(game) && Pressable(naked), 600));
        naked.onClick.Invoke();
        CommonUnitBehaviour unit = null;
        Assert.True(Engine.RunUntil(() => !TapIfPaused(game) && (unit = game.UnitRegister.LeftUnits.OfType<CommonUnitBehaviour>().FirstOrDefault()) != null, 300));
        var damage = unit.Creature.MeleeDamage.Value;

        // The HUD's buff button spends one and raises the damage of the units in battle; while it runs, no buff starts.
        var buffs = Host.Field<List<Button>>(Host.Field<BuffPanel_v2>(game, "buffPanel"), "buffButtons");
        // The buttons are indexed by the buff type's value.
        buffs[(int)BuffManager.Type.EnhancedTeam].onClick.Invoke();
        Assert.True(Engine.RunUntil(() => unit.Creature.MeleeDamage.Value > damage, 100));
        Assert.Equal(0, BuffManager.Instance.GetBuffCount(BuffManager.Type.EnhancedTeam));
        buffs[(int)BuffManager.Type.EnergyDrink].onClick.Invoke();
        // While the first buff runs, the EnergyDrink press starts nothing and spends nothing.
        Assert.False(game.CooldownManager.IsBuffActive);
        Assert.Equal(1, BuffManager.Instance.GetBuffCount(BuffManager.Type.EnergyDrink));
        Assert.Empty(faults);
    }

    [Fact]
    public void AnUpgradedTurretShootsPastOurUnitsAtTheZombiesWithItsUpgradedDamageAndReload()
    {
        // The player won the first battle and reached the top rank; he upgrades the bus in the garage, the turret twice on its
        // card (damage 15 to 19, reload 1 s to 0.9 s), and goes to the second mission.
        var dataPath = WinTheFirstBattle();
        RankStorage.Instance.AddXP(RankStorage.Instance.MaxXP);
        Host.Relaunch(dataPath, () =>
        {
            // 1000 coins cover the bus upgrade and both turret upgrades.
            MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, 1000);
            MenuManager.Instance.BottomButtonsPanel.BusUpgradeButton.onClick.Invoke();
            Engine.RunFrame();
            Host.Field<GreenButton>(MenuManager.Instance.CurrentMenu, "buttonUpgrade").onClick.Invoke();
            MenuManager.Instance.CurrentMenu.FullscreenCloseButtonClicked.Invoke();
            var faults = Faults();
            MenuManager.Instance.BottomButtonsPanel.TeamButton.onClick.Invoke();
            Engine.RunFrame();
            var team = Host.Field<List<UnitButton>>(Host.Field<object>(MenuManager.Instance.CurrentMenu, "teamMenuPanelDefenders"), "buttons");
            Host.Field<Button>(team.Single(b => b.UnitId == CreatureTemplate.CreatureType.item_turret), "button").onClick.Invoke();
            Engine.RunFrame();
            var card = MenuManager.Instance.GetMenu<CardMenu>();
            var content = Host.Field<UnitUpgradeContent>(card, "content");
            for (var level = 1; level <= 2; level++)
            {
                Host.Field<GreenButton>(content, "buttonUpgrade").onClick.Invoke();
                // The card stays locked while an upgrade plays. The next press waits until it
                // unlocks.
                Assert.True(Engine.RunUntil(() => !card.Locked, 300));
                // At level 1 the card shows the next level's shorter reload (0.9 s) as better.
                if (level == 1)
                    Assert.Equal(UnitParamPanel.TextColor.Green, Host.Field<List<UnitParamPanel>>(content, "paramPanels")
                        .Single(p => p.CurrentPanelType == UnitParamPanel.PanelType.BattleItemUpgradableParam && p.BattleItemUpgradeType == BattleItemUpgradeManager.UpgradeType.ReloadTime).NextValueColor);
            }
            Assert.Equal(2, BattleItemUpgradeManager.Instance.GetCurrentLevel(CreatureTemplate.CreatureType.item_turret));
            card.FullscreenCloseButtonClicked.Invoke();
            MenuManager.Instance.CurrentMenu.FullscreenCloseButtonClicked.Invoke();

            // After the tutorial's barrel, two naked units go at the zombies; the turret is put down behind them.
            var game = EnterBattle(2);
            var hits = new List<(ICommonBehaviour dealer, ICommonBehaviour target, int damage)>();
            game.UnitRegister.UnitWasAttacked += (dealer, target, damage, type, x, options) => hits.Add((dealer, target, damage));
            var barrel = game.CanvasHudBattle.UnitsPanel.FindButton(CreatureTemplate.CreatureType.item_barrel);
            Assert.True(Engine.RunUntil(() => !TapIfPaused(game) && !TutorialManager.IsTutorialUIActive && barrel.CanBuyCard(), 600));
            Drop(game, barrel, game.UnitRegister.RightUnits.Where(u => u.Type == UnitType.Zombie).OrderBy(u => u.XYZ.x).First().XYZ);
            var naked = HireButton(game, CreatureTemplate.CreatureType.h_naked);
            var turret = game.CanvasHudBattle.UnitsPanel.FindButton(CreatureTemplate.CreatureType.item_turret);
            ICommonBehaviour ours = null;
            Assert.True(Engine.RunUntil(() =>
            {
                if (TapIfPaused(game) || TutorialManager.IsTutorialUIActive)
                    return false;
                var humans = game.UnitRegister.LeftUnits.Where(u => u.Type == UnitType.Human && !u.IsDead).OrderBy(u => u.XYZ.x).ToList();
                // Hiring stops at two living humans.
                if (humans.Count < 2 && Pressable(naked))
                    naked.onClick.Invoke();
                // Sorted by x, the last human is the one nearest the zombies.
                ours = humans.LastOrDefault();
                // Zombies within 150 units of our front unit are close enough for the turret to
                // reach.
                return ours != null && turret.CanBuyCard() && game.UnitRegister.RightUnits.Any(u => u.Type == UnitType.Zombie && u.XYZ.x - ours.XYZ.x < 150);
            }, 3000));
            // 80 units behind the front unit puts our humans between the turret and the zombies.
            Drop(game, turret, ours.XYZ + Vector3.left * 80);

            // Its bullets fly past our units (the project's layers: a team's bullets pass its own units) and hit the zombies.
            var shots = new List<float>();
            var bullets = new HashSet<Bullet>();
            Assert.True(Engine.RunUntil(() =>
            {
                TapIfPaused(game);
                // HashSet.Add is false for a bullet already seen, so each shot is timed once, in
                // the frame it first appears.
                foreach (var bullet in Object.FindObjectsOfType<Bullet>().Where(b => Host.Field<ICommonBehaviour>(b, "dealer") is TurretBehaviour && bullets.Add(b)))
                    shots.Add(Time.fixedTime);
                return shots.Count == 2;
            }, 600), "the turret did not shoot twice");
            // 30 more frames let the bullets already in flight land.
            Engine.RunUntil(() => false, 30);
            var turretHits = hits.Where(h => h.dealer is TurretBehaviour).ToList();
            Assert.NotEmpty(turretHits);
            Assert.All(turretHits, h => Assert.Equal((UnitTeam.Right, 19), (h.target.Team, h.damage)));
            // With the 0.9 s reload, the window leaves room for the shots' frame timing.
            Assert.InRange(shots[1] - shots[0], 0.89f, 0.95f);
            // Its creature has the level's hit points (260), on which it takes damage.
            var placed = Assert.Single(game.UnitRegister.LeftUnits.OfType<TurretBehaviour>());
            Assert.Same(placed.HealthPoints, placed.Creature.HealthPoints);
            Assert.Equal(260, placed.Creature.HealthPoints.Max);
            Assert.Empty(faults);
        });
    }
}
