using System;
using System.Linq;
using System.Reflection;
using Headless;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// What each scene of the build holds: the engine builds these root objects when the scene loads (the references left
// unset get blank objects, as a prefab with empty children would).
public static class Scenes
{
    public static void Register()
    {
        Art.MixerGroups = new[] { "Master", "Battle" };
        // The sprites the game looks up by name in its sprite holders: currency bar icons, mission cell icons, and the
        // tiles of each set's map (bundle "maptiles/<set>").
        Art.Sprites["barIcons"] = new[] { "bar_coins", "bar_spins", "bar_prem", "bar_tickets", "bar_fuel", "bar_xp" };
        Art.Sprites["spriteHolderMissionIcons"] = new[] { "zombiesMap", "starsMap", "skullMap", "boxMenu" };
        for (var set = 1; set <= SetManager.MaxSetCount; set++)
            Art.Sprites[set.ToString()] = new[] { "tile1" };
        Prefabs.Register();
        Engine.RegisterScene("Starter", () => new GameObject("Starter").AddComponent<StarterSceneController>());
        Engine.RegisterScene("Splash", () => new GameObject("Splash").AddComponent<SplashSceneController>());
        Engine.RegisterScene("Empty", () => { });
        Engine.RegisterScene("Map", BuildMap);
        Engine.RegisterScene(GameController.BattleSceneName, BuildBattle);
    }

    // The loading screen, the sound manager and the map; the map's buttons and its quests panels (left and right) are
    // under its UI (bgUI), and the battle's bars of the shared menu manager are inactive.
    private static void BuildMap()
    {
        new GameObject("LoadScreen").AddComponent<LoadScreenPresenter>();
        new GameObject("SoundManager").AddComponent<SoundManager>();
        var map = new GameObject("MapController").AddComponent<MapController>();
        var bgUI = Child(map.transform, "BgUI");
        var menus = Child(map.transform, "MenuManager").AddComponent<MenuManager>();
        var battleBars = Child(menus.transform, "BattleBars");
        battleBars.SetActive(false);
        Set(map, "bgUI", bgUI);
        Set(map, "menuManager", menus);
        var bottomButtons = Child(bgUI.transform, "BottomButtons").AddComponent<BottomButtonsPanel>();
        Set(menus, "bottomButtonsPanel", bottomButtons);
        // The zombiepedia and Google Play buttons, each with the red mark that the panel's UpgradeNotification lights.
        var marks = Child(bottomButtons.transform, "UpgradeNotification").AddComponent<UpgradeNotification>();
        Set(bottomButtons, "upgradeNotification", marks);
        foreach (var name in new[] { "zombiepedia", "googlePlay" })
        {
            var button = Child(bottomButtons.transform, name + "Button", typeof(RectTransform)).AddComponent<Button>();
            Set(bottomButtons, name + "Button", button);
            Set(marks, name + "Notification", Child(button.transform, "Notification", typeof(RectTransform)).GetComponent<RectTransform>());
        }
        Set(menus, "setChangeButton", Child(bgUI.transform, "SetChangeButton").AddComponent<SetChangeButton>());
        // The player's rank (its button opens the profile).
        Child(bgUI.transform, "PlayerRank").AddComponent<PlayerRank>();
        Set(menus, "zombiesCounter", Child(battleBars.transform, "ZombiesCounter").AddComponent<EventZombiesCounter>());
        Set(menus, "waterBar", Child(battleBars.transform, "WaterBar").AddComponent<WaterBar>());
        Set(menus, "rageBar", Child(battleBars.transform, "RageBar").AddComponent<RageBar>());
        Child(menus.transform, "WarningMessages").AddComponent<WarningMessageManager>();
        Set(map, "questsPanels", new[] { Quests(bgUI.transform, QuestsPanel.PanelType.Left), Quests(bgUI.transform, QuestsPanel.PanelType.Right) });
        // The zombiepedia's camera renders its pages; its script gets the camera's messages.
        var zombiepediaCamera = Child(map.transform, "ZombiepediaCamera");
        Set(map, "zombiepediaCamera", zombiepediaCamera.AddComponent<ZombiepediaCamera>());
        Set(zombiepediaCamera.GetComponent<ZombiepediaCamera>(), "cameraComponent", zombiepediaCamera.AddComponent<Camera>());
    }

    // The battle: the bus with its door spawner and its driver (out of sight), the HUD with the hire panel and the buff panel
    // (a button for each battle buff, with the number the player has), the battle's menu
    // manager (the map's buttons and the event counter hidden), the controller with its cameras, fade, explosions and the
    // prefabs that are not blank (Prefabs), the tutorial with its steps (each shown when it starts) and the mission's
    // objects, awoken in that order.
    private static void BuildBattle()
    {
        var unit = Prefabs.Unit();
        var bus = new GameObject("BattleBus", typeof(BoxCollider), typeof(BusBehaviour)).AddComponent<BattleBus>();
        var humanSpawner = Child(bus.transform, "HumanSpawner").AddComponent<HumanSpawner>();
        Set(bus, "spawner", humanSpawner);
        Set(bus, "billPrefab", unit);
        Set(bus.GetComponent<BusBehaviour>(), "explosionOnDeath", Prefabs.Explosions(bus.transform));
        var driver = Child(bus.transform, "Driver");
        driver.SetActive(false);
        var driverMove = driver.AddComponent<DriverMoveFromBus>();
        Set(driverMove, "bus", bus);
        Set(driverMove, "humanSpawner", humanSpawner);
        var driverAnimator = Child(driver.transform, "DriverAnimator");
        driverAnimator.SetActive(false);
        Set(driverMove, "driverAnimator", driverAnimator.AddComponent<Animator>());
        Set(bus, "driverMoveFromBus", driverMove);

        var hud = new GameObject("CanvasHudBattle", typeof(RectTransform)).AddComponent<CanvasHudBattle>();
        Set(hud, "unitsPanel", Child(hud.transform, "UnitsPanel").AddComponent<UnitsPanel>());
        var buffs = Child(hud.transform, "BuffPanelHolder", typeof(CanvasGroup)).AddComponent<BuffPanel_v2>();
        Set(hud, "buffPanelHolder", buffs.GetComponent<CanvasGroup>());
        for (var buff = BuffManager.Type.EnhancedTeam; buff < BuffManager.Type.Count; buff++)
        {
            var button = Child(buffs.transform, buff.ToString()).AddComponent<Button>();
            Get<System.Collections.Generic.List<Button>>(buffs, "buffButtons").Add(button);
            Get<System.Collections.Generic.List<TextV2>>(buffs, "buffCounts").Add(Child(button.transform, "Count").AddComponent<TextV2>());
        }

        var menus = new GameObject("MenuManager").AddComponent<MenuManager>();
        var mapButtons = Child(menus.transform, "MapButtons");
        mapButtons.SetActive(false);
        Set(menus, "bottomButtonsPanel", Child(mapButtons.transform, "BottomButtons").AddComponent<BottomButtonsPanel>());
        Set(menus, "setChangeButton", Child(mapButtons.transform, "SetChangeButton").AddComponent<SetChangeButton>());
        var zombiesCounter = Child(menus.transform, "ZombiesCounter");
        zombiesCounter.SetActive(false);
        Set(menus, "zombiesCounter", zombiesCounter.AddComponent<EventZombiesCounter>());

        var game = new GameObject("GameController").AddComponent<GameController>();
        var camera = Child(game.transform, "MainCamera", typeof(Camera), typeof(ScreenColorOverlay)).GetComponent<Camera>();
        camera.orthographic = true;
        camera.transform.position = new Vector3(0f, 0f, -10f);
        Set(game, "mainCamera", camera);
        Set(game, "menuManager", menus);
        Set(game, "fadeController", Child(game.transform, "Fade", typeof(RawImage)).AddComponent<BattleFadeController>());
        Set(game, "newUnitBattleButton", Child(game.transform, "NewUnitButton", typeof(RectTransform), typeof(Button)).AddComponent<NewUnitBattleButton>());
        Set(game, "canvasHudBattle", hud);
        Set(game, "battleBus", bus);
        Set(game, "battleUnitPrefab", unit);
        Set(game, "bullet", Art.Prefab<Bullet>());
        Set(game, "holderActionDrops", Prefabs.ActionDrops());
        Set(game, "buffPanel", buffs);
        var explosions = Child(game.transform, "Explosions").AddComponent<Explosions>();
        Set(explosions, "boxColliderExplosion", Art.Prefab<BoxColliderExplosion>());
        Set(explosions, "damageExplosion", Art.Prefab<DamageExplosion>());
        Set(game, "explosions", explosions);

        var tutorial = new GameObject("TutorialManager").AddComponent<TutorialManager>();
        foreach (var step in typeof(TutorialManager).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => typeof(BaseTutorialStep).IsAssignableFrom(f.FieldType)))
        {
            var stepObject = Child(tutorial.transform, step.Name);
            stepObject.SetActive(false);
            step.SetValue(tutorial, stepObject.AddComponent(step.FieldType));
        }
        Set(game, "tutorialManager", tutorial);
        new GameObject("MissionObjectsManager").AddComponent<MissionObjectsManager>();
        new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
    }

    // A quests panel: its buttons in a scroll rect's content, laid out in a column; its offers button has a timer.
    private static QuestsPanel Quests(Transform parent, QuestsPanel.PanelType side)
    {
        var quests = Child(parent, "QuestsPanel" + side, typeof(RectTransform)).AddComponent<QuestsPanel>();
        var scroll = Child(quests.transform, "Scroll").AddComponent<ScrollRect>();
        scroll.content = (RectTransform)Child(scroll.transform, "Content").AddComponent<VerticalLayoutGroup>().transform;
        Set(quests, "panelType", side);
        Set(quests, "scrollRect", scroll);
        Set(quests, "offersButtonPrefab", Engine.Prefab(() =>
        {
            var offers = new GameObject("OffersButton", typeof(RectTransform));
            offers.AddComponent<OfferTimer>();
            return offers.AddComponent<BaseQuestButton>();
        }));
        return quests;
    }

    internal static GameObject Child(Transform parent, string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent, false);
        return go;
    }

    // A serialized field as the scene file sets it.
    internal static void Set(object target, string field, object value)
    {
        Field(target, field).SetValue(target, value);
    }

    // A serialized field as the scene file sets it, or as the code reads it.
    internal static T Get<T>(object target, string field)
    {
        return (T)Field(target, field).GetValue(target);
    }

    private static FieldInfo Field(object target, string field)
    {
        var type = target.GetType();
        while (type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic) == null)
            type = type.BaseType;
        return type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic);
    }
}
