using System;
using System.IO;
using System.Reflection;
using Headless;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the stand-in engine as the example does, with a fresh folder for the game's files.
public static class Host
{
    public static string Start()
    {
        return Start(Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
    }

    // Starts the engine on the game's files in dataPath, as a new launch of the app (a new process).
    static string Start(string dataPath)
    {
        Engine.Start(dataPath);
        Relaunch.ResetStatics();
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
        dataPath = dataPath == null ? Start() : Start(dataPath);
        Engine.LoadScene("Starter");
        Assert.True(Engine.RunUntil(MapLoaded, 600), "the map did not load");
        return dataPath;
    }

    // A serialized field of a scene object or menu: the button, text or panel that the screen shows.
    public static T Field<T>(object target, string name)
    {
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (field != null)
            {
                return (T)field.GetValue(target);
            }
        }
        throw new MissingFieldException(target.GetType().Name, name);
    }

    // Quits the game as the device does (it saves), so that a later start on the same folder loads the save.
    public static void Quit()
    {
        Application.Quit();
    }
}
