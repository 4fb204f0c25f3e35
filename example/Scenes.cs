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
        Art.Sprites["barIcons"] = new[] { "bar_coins", "bar_prem", "bar_tickets", "bar_fuel" };
        Art.Sprites["spriteHolderMissionIcons"] = new[] { "zombiesMap", "starsMap", "skullMap" };
        for (var set = 1; set <= SetManager.MaxSetCount; set++)
            Art.Sprites[set.ToString()] = new[] { "tile1" };
        Prefabs.Register();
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
        var type = target.GetType();
        while (type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic) == null)
            type = type.BaseType;
        type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
