/*
 * Starts the game headless and checks how it starts up. It checks the order of scenes from the
 * starter through the splash to the map. It checks that the shipped config reaches the game's
 * singletons and that the map shows stored missions. It checks that the drop generator's state
 * carries over a save.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Headless;
using Newtonsoft.Json.Linq;
using Plugins;
using SaveGame;
using UnityEngine;
using Xunit;

public class StartTests
{
    // The shipped default config, as the game's Resources hold it.
    static JObject Config()
    {
        // Reads the JSON copied beside the test assembly, so each expected value below comes from
        // that file and not from a number written into the test.
        return JObject.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Resources", "primarydata.json")));
    }

    [Fact]
    public void StarterGoesThroughSplashToTheLoadedMap()
    {
        var log = new List<string>();
        IOSLogger.Logged += log.Add;
        try
        {
            Host.Start();
            Engine.LoadScene("Starter");

            Assert.True(Program.RunToMap(600));
            // Only the two controllers' lines count and bundle-loading lines are dropped, so
            // logging from other components cannot change the order checked.
            Assert.Equal(
                new[] { "StarterSceneController.Awake", "SplashSceneController.Awake", "SplashSceneController.OnBundleLoaded", "StarterSceneController.Unload" },
                log.Where(l => l.StartsWith("StarterSceneController.") || l.StartsWith("SplashSceneController.")).Where(l => !l.Contains("LoadBundle")).ToArray());
            // Once the starter has unloaded, no object named Starter remains.
            Assert.Null(GameObject.Find("Starter"));
        }
        finally
        {
            // Unsubscribed in finally so that a failed assertion does not leave this list
            // collecting lines from later tests.
            IOSLogger.Logged -= log.Add;
        }
    }

    [Fact]
    public void LoadingAppliesTheShippedConfigAndTheMapShowsItsMissions()
    {
        Host.StartToMap();

        var config = Config();
        Assert.True(ConfigAndDateLoader.Instance.IsConfigLoaded);
        Assert.True(SaveGameService.Instance.IsLoaded);
        // Each JSON token is cast to int and compared with what the singletons hold after loading;
        // for example, h_cop's cost in the config is checked against its Water cost.
        Assert.Equal((int)config["battleparam_StartingManaResource"], BattleParams.Instance.StartingManaResource);
        Assert.Equal((int)config["param_MaxStamina"], WebConfigParams.Instance.MaxStamina);
        Assert.Equal((int)config["unit_h_cop"]["cost"], UnitsManager.Instance.GetCreature(CreatureTemplate.CreatureType.h_cop).Cost.Water);

        var shown = TilesStorage.Instance.CellCollection.MainTiles.Select(c => c.MapObject).OfType<MissionPrefab>().Select(m => m.MissionId).ToArray();
        Assert.NotEmpty(shown);
        Assert.All(shown, id => Assert.NotNull(MissionsStorage.Instance.GetMission(id)));
    }

    [Fact]
    public void SeededDropsGoOnFromTheSavedGame()
    {
        var dataPath = Host.StartToMap();
        SaveGameService.Instance.SaveUserData("test", SaveGameService.SaveMode.LocalAndServer, false);
        var next = DropManager.Instance.RandomInt(0, int.MaxValue, DropManager.RandomSeed.Craft);
        // The draw comes after the save, so the relaunch, which loads that save, is expected to
        // draw this same number again from the Craft seed.
        Host.Crash();

        Host.Relaunch(dataPath, () => Assert.Equal(next, DropManager.Instance.RandomInt(0, int.MaxValue, DropManager.RandomSeed.Craft)));
    }
}
