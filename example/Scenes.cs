using Headless;
using UnityEngine;

// What each scene of the build holds: the engine builds these root objects when the scene loads.
public static class Scenes
{
    public static void Register()
    {
        Art.MixerGroups = new[] { "Master", "Battle" };
        Engine.RegisterScene("Starter", () => new GameObject("Starter").AddComponent<StarterSceneController>());
        Engine.RegisterScene("Splash", () => new GameObject("Splash").AddComponent<SplashSceneController>());
        Engine.RegisterScene("Empty", () => { });
        Engine.RegisterScene("Map", () =>
        {
            new GameObject("LoadScreen").AddComponent<LoadScreenPresenter>();
            new GameObject("MapController").AddComponent<MapController>();
        });
    }
}
