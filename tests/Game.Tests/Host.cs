using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Headless;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the stand-in engine as the example does, with a fresh folder for the game's files (or the given one). Each test
// is a launch of its own (Launches): the game starts once in it, as once in a process on the device.
public static class Host
{
    /// <summary>
    /// Static, so each launch's fresh copy of this class starts with it false.
    /// </summary>
    static bool started;

    public static string Start(string dataPath = null, RuntimePlatform platform = RuntimePlatform.Android)
    {
        if (started)
            throw new InvalidOperationException("The game starts once in a launch (its singletons are made once per process): Host.Relaunch starts it again.");
        started = true;
        // A new folder per test, so no save of an earlier test is loaded.
        dataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Engine.Start(dataPath, platform);
        Scenes.Register();
        return dataPath;
    }

    public static bool MapLoaded()
    {
        return MapController.Instance != null && MapController.Instance.MapLoader.IsLoaded;
    }

    // Starts the game from "Starter" (on a fresh device, or on the given one) and runs it until the map has loaded; asked for
    // privacy consent first, the player gives it (Program.RunToMap).
    public static string StartToMap(string dataPath = null, RuntimePlatform platform = RuntimePlatform.Android)
    {
        dataPath = Start(dataPath, platform);
        Engine.LoadScene("Starter");
        Assert.True(Program.RunToMap(600), "the map did not load");
        return dataPath;
    }

    // Taps the player's rank on the map, the opener of the profile (shown on the map's next frame).
    public static ProfileMenu OpenProfile()
    {
        Engine.RunFrame();
        Field<UnityEngine.UI.Button>(UnityEngine.Object.FindObjectOfType<PlayerRank>(), "rankBtn").onClick.Invoke();
        Engine.RunFrame();
        return Assert.IsType<ProfileMenu>(MenuManager.Instance.CurrentMenu);
    }

    // A serialized field of a scene object or menu: the button, text or panel that the screen shows.
    public static T Field<T>(object target, string name)
    {
        // GetField with DeclaredOnly misses a base class's private fields, so each base type is
        // searched in turn.
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (field != null)
            {
                // A wrong T throws an invalid cast here.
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

    static bool crashed;

    // The app ends without quitting (it crashed, or the system killed it): Relaunch then starts it again with no quit.
    public static void Crash()
    {
        crashed = true;
    }

    // Quits the game (unless it quit or crashed), starts it again on the same device (and platform) in a new process (a
    // new launch, see Launches) and runs the rest of the test there: a lambda that captures nothing of the game.
    public static void Relaunch(string dataPath, Action rest)
    {
        Relaunch(dataPath, null, rest);
    }

    // The same, where what the device holds outside the app (a test's sign-in to an SDK) is set up again in the new launch
    // (device) before the game starts.
    public static void Relaunch(string dataPath, Action device, Action rest)
    {
        // A quit already asked for is not asked again; a crash skips the quit and with it the
        // save.
        if (!Engine.QuitRequested && !crashed)
            Quit();
        // A fresh copy of this assembly, whose Host has not started yet.
        var tests = new Launches.Launch().Tests;
        try
        {
            if (device != null)
                Run(tests, device);
            var start = tests.GetType("Host").GetMethod("StartToMap");
            // The platform enum is a different type in the new launch, so this launch's value is
            // converted to it by number.
            start.Invoke(null, new[] { dataPath, Enum.ToObject(start.GetParameters()[1].ParameterType, Application.platform) });
            Run(tests, rest);
        }
        catch (TargetInvocationException e)
        {
            // Rethrows the failure from inside the new launch with its own stack, so the test
            // reports the real assertion.
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
    }

    // Runs a lambda of this launch's tests as the new launch's copy of them has it, with the plain values it captured.
    static void Run(Assembly tests, Action action)
    {
        // Both copies come from the same file, so the lambda's metadata token names the same
        // method in the new copy.
        var method = tests.ManifestModule.ResolveMethod(action.Method.MetadataToken);
        object target = null;
        if (action.Target != null)
        {
            // The closure's class is made anew and its public fields copied by name; a captured
            // game object would still belong to the old launch.
            target = Activator.CreateInstance(method.DeclaringType);
            foreach (var field in action.Target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                method.DeclaringType.GetField(field.Name).SetValue(target, field.GetValue(action.Target));
        }
        method.Invoke(target, null);
    }
}
