using System;
using System.Linq;
using System.Reflection;
using Headless;
using UnityEngine;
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
        // The debug menu's: the units' and battle items' pictures, and the boxes' award icons.
        Art.Sprites["unitsHolder"] = Art.Sprites["itemsHolder"] = Enum.GetNames(typeof(CreatureTemplate.CreatureType));
        Art.Sprites["awardIcons"] = Array.ConvertAll(Enum.GetNames(typeof(Shop.Box)), b => "award_box_" + b);
        Art.Sprites["spriteHolderMissionIcons"] = new[] { "zombiesMap", "starsMap", "skullMap" };
        // The quests panels' buttons: their taps (gold, green, red).
        Art.Sprites["questTapHolder"] = new[] { "gold", "green", "red" }.SelectMany(t => new[] { "quest_" + t, "quest_" + t + "_tap" }).ToArray();
        // The heads (of the quest givers, and the weekly events' banners) and the weekly events' icons.
        Art.Sprites["heads"] = Enum.GetNames(typeof(UnitsHeadsStorage.Head)).Select(h => "unit_" + h + "_crop")
            .Concat(Enum.GetNames(typeof(WeeklyEvent.EventTypes)).Select(e => e + "_banner")).ToArray();
        Art.Sprites["eventIcons"] = new[] { "common", "rage", "halloween", "xmas" };
        for (var set = 1; set <= SetManager.MaxSetCount; set++)
            Art.Sprites[set.ToString()] = new[] { "tile1" };
        // The settings toggles of the profile menu and the privacy menu's: the toggle prefab (on, as Unity's toggle control is made) with its caption.
        var toggle = Resources.Load<Toggle>("Prefabs/SettingsToggle");
        toggle.isOn = true;
        Resources.Load<TextV2>("Prefabs/SettingsToggleCaption").transform.SetParent(toggle.transform, false);
        var profile = Resources.Load<ProfileMenu>("Menus/ProfileMenu");
        foreach (var name in new[] { "soundToggle", "musicToggle", "tipsToggle", "notificationsToggle" })
            Set(Get<object>(profile, name), "prefab", toggle.gameObject);
        Set(Get<object>(Resources.Load<PrivacyAcceptMenu>("Menus/PrivacyAcceptMenu"), "prefabInstanceToggle"), "prefab", toggle.gameObject);
        // The language list's viewport, sized by its layout element.
        var languages = Get<ScrollRect>(Resources.Load<LanguageSelectMenu>("Menus/LanguageSelectMenu"), "scroller");
        languages.viewport = (RectTransform)Resources.Load<LayoutElement>("Prefabs/LanguageListViewport").transform;
        languages.viewport.SetParent(languages.transform, false);
        // The debug menu's panels are its children.
        var debug = Resources.Load<DebugMenu>("Menus/DebugMenu");
        foreach (var panel in new[] { typeof(DebugMenuCurrency), typeof(DebugMenuBoxes), typeof(DebugMenuLocalTime), typeof(DebugMenuTimeBoxes), typeof(DebugMenuUpgradeUnits) })
            ((Component)Resources.Load("Prefabs/" + panel.Name, panel)).transform.SetParent(debug.transform, false);
        Prefabs.Register();
        UpgradePrefabs.Register();
        Engine.RegisterScene("Starter", () => new GameObject("Starter").AddComponent<StarterSceneController>());
        Engine.RegisterScene("Splash", () => new GameObject("Splash").AddComponent<SplashSceneController>());
        Engine.RegisterScene("Empty", () => { });
        Engine.RegisterScene("Map", BuildMap);
        // The sound bundles' prefabs ("sounds/<bundle>"), each holding its players.
        foreach (SoundManager.SoundBundle bundle in Enum.GetValues(typeof(SoundManager.SoundBundle)))
        {
            var players = typeof(SoundManager).Assembly.GetType(bundle.ToString());
            if (players != null)
                Engine.RegisterPrefab(bundle.ToString().ToLowerInvariant(), () => new GameObject(players.Name).AddComponent(players));
        }
        // A menu's reward panel: each figure's text sits under a CanvasGroup that shows or hides it.
        Engine.RegisterPrefab("Menus/EnterTheBattleMenu", () =>
        {
            var menu = new GameObject("EnterTheBattleMenu", typeof(RectTransform)).AddComponent<EnterTheBattleMenu>();
            Set(menu, "rewardPanel", RewardPanel(menu.transform));
            return menu;
        });
        Engine.RegisterPrefab("Menus/QuestUnitMenu", QuestUnitMenu);
        // PVP: the menu of a player without enough units (its bundle's asset holds it, it shows the units to collect); the PVP menu's views report to it,
        // the cells and buttons of its deck editor have their unit level icons, its head panels their rewards; the sprites
        // of the units and the leagues.
        Art.Build<PVPAvailableScriptable>(s => Set(s, "menu", Art.Prefab<PVPAvailableMenu>()));
        Art.Build<PVPAvailableMenu>(m => Instance<CollectBigTextToUnlock>(Get<PrefabInstance>(m, "prefabInstanceCollectUnits")));
        Art.Build<PVPUnitCell>(c => Instance<UnitLevelIcon>(Get<PrefabInstance>(c, "prefabInstanceUnitLevelIcon")));
        Art.Build<PVPHireButton>(b => Instance<UnitLevelIcon>(Get<PrefabInstance>(b, "prefabInstanceUnitLevelIcon")));
        Art.Build<PVPMenu>(m =>
        {
            foreach (var view in new[] { "roomView", "editDeckView", "rewardView" })
                Set(Get<ViewColleague>(m, view), "mediator", m);
        });
        Art.Build<PVPHeadPanel>(p => Set(Get<PrefabInstance>(p, "rewardPanelInstance"), "prefab", Engine.Prefab(() => RewardPanel(null)).gameObject));
        Art.Sprites["units"] = Art.Sprites["unitsImages"] = Enum.GetNames(typeof(CreatureTemplate.CreatureType));
        Art.Sprites["panelsSpriteHolder"] = Art.Sprites["iconsSpriteHolder"] = Enumerable.Range(1, 10).Select(l => "league" + l).ToArray();
        // The weekly event's menu: its leaderboard's reward panels show a reward panel made from its prefab.
        Engine.RegisterPrefab("Menus/WeeklyEventMenu", () =>
        {
            var menu = new GameObject("WeeklyEventMenu", typeof(RectTransform)).AddComponent(GameType("WeeklyEventMenu"));
            var panels = Child(menu.transform, "Panels").AddComponent(GameType("WeeklyEventMenuPanelsController"));
            var reward = Child(panels.transform, "RewardPanelPrefab").AddComponent(GameType("WeeklyEventRewardPanel"));
            var rewards = Child(reward.transform, "RewardPanel").AddComponent<PrefabInstance>();
            Set(rewards, "prefab", Engine.Prefab(() => RewardPanel(null)).gameObject);
            Set(reward, "rewardPanelInstance", rewards);
            Set(panels, "prefabRewardPanel", reward);
            Set(menu, "panels", panels);
            return menu;
        });
        // The inbox: its accept all button has its text.
        Engine.RegisterPrefab("Menus/InboxMenu", () =>
        {
            var menu = new GameObject("InboxMenu", typeof(RectTransform)).AddComponent<InboxMenu>();
            var acceptAll = Child(menu.transform, "ButtonAcceptAll").AddComponent<Button>();
            Child(acceptAll.transform, "Text").AddComponent<TextV2>();
            Set(menu, "buttonAcceptAll", acceptAll);
            return menu;
        });
    }


    // The sound manager, the loading screen and the map; the map's buttons and its quests panels (left and right) are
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
        Set(menus, "bottomButtonsPanel", Child(bgUI.transform, "BottomButtons").AddComponent<BottomButtonsPanel>());
        Set(menus, "setChangeButton", Child(bgUI.transform, "SetChangeButton").AddComponent<SetChangeButton>());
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

    // The quest giver's menu: its buttons and progress bar are the sections it switches between, its reward panel and
    // watch video button are made from their prefabs.
    private static QuestUnitMenu QuestUnitMenu()
    {
        var menu = new GameObject("QuestUnitMenu", typeof(RectTransform)).AddComponent<QuestUnitMenu>();
        var rewards = Child(menu.transform, "RewardPanel").AddComponent<PrefabInstance>();
        Set(rewards, "prefab", Engine.Prefab(() => RewardPanel(null)).gameObject);
        var watch = Child(menu.transform, "ButtonWatchVideo").AddComponent<PrefabInstance>();
        Set(watch, "prefab", Engine.Prefab(() => new GameObject("WatchVideoButton", typeof(Button)).AddComponent<WatchVideoButton>()).gameObject);
        var ok = Child(menu.transform, "ButtonOk").AddComponent<GreenButton>();
        var support = Child(menu.transform, "ButtonSupport").AddComponent<Button>();
        var progress = Child(menu.transform, "ProgressBar").AddComponent<ProgressBar>();
        var claim = Child(menu.transform, "ButtonClaim").AddComponent<Button>();
        Set(menu, "rewardPanelInstance", rewards);
        Set(menu, "buttonWatchVideoInstance", watch);
        Set(menu, "buttonOk", ok);
        Set(menu, "buttonSupport", support);
        Set(menu, "progressBar", progress);
        Set(menu, "buttonClaim", claim);
        var sections = Child(menu.transform, "Sections").AddComponent<SectionSelector>();
        Set(sections, "sections", new[] { ok.gameObject, watch.gameObject, support.gameObject, progress.gameObject, claim.gameObject });
        Set(menu, "sectionSelectorButtons", sections);
        return menu;
    }

    private static RewardPanel RewardPanel(Transform parent)
    {
        var panel = Child(parent, "RewardPanel", typeof(HorizontalLayoutGroup), typeof(ContentSizeFitter)).AddComponent<RewardPanel>();
        foreach (var text in new[] { "textCoins", "textPrem", "textExp", "textStamina", "textBuffs", "textShopBox1", "textLegBox", "textItems" })
            Set(panel, text, Child(Child(panel.transform, text, typeof(CanvasGroup), typeof(HorizontalLayoutGroup)).transform, "Text").AddComponent<TextV2>());
        return panel;
    }

    // A PrefabInstance holding a prefab of T.
    private static void Instance<T>(PrefabInstance instance) where T : Component
    {
        Set(instance, "prefab", Art.Prefab<T>().gameObject);
    }

    // A class of the game that only the game's own code names (internal).
    private static System.Type GameType(string name)
    {
        return typeof(Game).Assembly.GetType(name);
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
