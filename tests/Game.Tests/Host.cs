using System;
using System.IO;
using Headless;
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
}
