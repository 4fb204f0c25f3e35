using System.Reflection;
using Headless;
using UnityEngine;

// What each scene of the build holds: the engine builds these root objects when the scene loads (the references left
// unset get blank objects, as a prefab with empty children would).
public static class Scenes
{
    public static void Register()
    {
        Art.MixerGroups = new[] { "Master", "Battle" };
        // The sprites the game looks up by name in its sprite holders: currency bar icons, mission cell icons, and the
        // tiles of each set's map (bundle "maptiles/<set>").
        Art.Sprites["barIcons"] = new[] { "bar_coins", "bar_spins", "bar_prem", "bar_tickets", "bar_fuel" };
        // The debug menu's: the units' and battle items' pictures, and the boxes' award icons.
        Art.Sprites["unitsHolder"] = Art.Sprites["itemsHolder"] = System.Enum.GetNames(typeof(CreatureTemplate.CreatureType));
        Art.Sprites["awardIcons"] = System.Array.ConvertAll(System.Enum.GetNames(typeof(Shop.Box)), b => "award_box_" + b);
        Art.Sprites["spriteHolderMissionIcons"] = new[] { "zombiesMap", "starsMap", "skullMap" };
        for (var set = 1; set <= SetManager.MaxSetCount; set++)
            Art.Sprites[set.ToString()] = new[] { "tile1" };
        // The settings toggles of the profile menu and the privacy menu's: the toggle prefab (on, as Unity's toggle control is made) with its caption.
        var toggle = Resources.Load<UnityEngine.UI.Toggle>("Prefabs/SettingsToggle");
        toggle.isOn = true;
        Resources.Load<TextV2>("Prefabs/SettingsToggleCaption").transform.SetParent(toggle.transform, false);
        var profile = Resources.Load<ProfileMenu>("Menus/ProfileMenu");
        foreach (var name in new[] { "soundToggle", "musicToggle", "tipsToggle", "notificationsToggle" })
            Set(Get<object>(profile, name), "prefab", toggle.gameObject);
        Set(Get<object>(Resources.Load<PrivacyAcceptMenu>("Menus/PrivacyAcceptMenu"), "prefabInstanceToggle"), "prefab", toggle.gameObject);
        // The language list's viewport, sized by its layout element.
        var languages = Get<UnityEngine.UI.ScrollRect>(Resources.Load<LanguageSelectMenu>("Menus/LanguageSelectMenu"), "scroller");
        languages.viewport = (RectTransform)Resources.Load<UnityEngine.UI.LayoutElement>("Prefabs/LanguageListViewport").transform;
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
    }

    // The loading screen and the map; the map's buttons are under its UI (bgUI), and the battle's bars of the shared
    // menu manager are inactive.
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
        // The zombiepedia's camera renders its pages; its script gets the camera's messages.
        var zombiepediaCamera = Child(map.transform, "ZombiepediaCamera");
        Set(map, "zombiepediaCamera", zombiepediaCamera.AddComponent<ZombiepediaCamera>());
        Set(zombiepediaCamera.GetComponent<ZombiepediaCamera>(), "cameraComponent", zombiepediaCamera.AddComponent<Camera>());
    }

    internal static GameObject Child(Transform parent, string name)
    {
        var go = new GameObject(name);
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
