using System;
using System.IO;
using Headless;
using UnityEngine.SceneManagement;

// Starts the game in its first scene, "Starter", and runs frames until the map has loaded, then prints its missions.
// Arguments: [frames to run at most, default 3000] [folder for the game's files, default <temp>/game-example]
public static class Program
{
    public static int Main(string[] args)
    {
        var maxFrames = args.Length > 0 ? int.Parse(args[0]) : 3000;
        var dataPath = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "game-example");

        Engine.Start(dataPath);
        Scenes.Register();
        Engine.LoadScene("Starter");
        var reached = Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Map", maxFrames);

        Console.WriteLine(reached
            ? "Loading done in \"" + SceneManager.GetActiveScene().name + "\" after " + UnityEngine.Time.frameCount + " frames"
            : "The map did not load in " + maxFrames + " frames; the scene is \"" + SceneManager.GetActiveScene().name + "\"");
        UnityEngine.Application.Quit();
        return reached ? 0 : 1;
    }
}
