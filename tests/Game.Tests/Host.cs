using System;
using System.IO;
using Headless;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the stand-in engine as the example does, with a fresh folder for the game's files.
public static class Host
{
    public static string Start()
    {
        var dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Engine.Start(dataPath);
        Scenes.Register();
        return dataPath;
    }

    public static bool MapLoaded()
    {
        return MapController.Instance != null && MapController.Instance.MapLoader.IsLoaded;
    }

    // Starts the game from "Starter" (on a fresh device, or on the given one) and runs it until the map has loaded.
    public static string StartToMap(string dataPath = null)
    {
        if (dataPath == null)
        {
            dataPath = Start();
        }
        else
        {
            Engine.Start(dataPath);
            Scenes.Register();
        }
        Engine.LoadScene("Starter");
        Assert.True(Engine.RunUntil(MapLoaded, 600), "the map did not load");
        return dataPath;
    }

    // Quits the game as the device does (it saves), so that a later start on the same folder loads the save.
    public static void Quit()
    {
        Application.Quit();
    }
}
