using System.Collections.Generic;
using System.Linq;
using Headless;
using Plugins;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    [Fact]
    public void StarterGoesThroughSplashToMap()
    {
        var log = new List<string>();
        IOSLogger.Logged += log.Add;
        try
        {
            Host.Start();
            Engine.LoadScene("Starter");

            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Map", 600));
            Assert.Equal(
                new[] { "StarterSceneController.Awake", "SplashSceneController.Awake", "SplashSceneController.OnBundleLoaded", "StarterSceneController.Unload" },
                log.Where(l => l.StartsWith("StarterSceneController.") || l.StartsWith("SplashSceneController.")).Where(l => !l.Contains("LoadBundle")).ToArray());
            Assert.Null(GameObject.Find("Starter"));
        }
        finally
        {
            IOSLogger.Logged -= log.Add;
        }
    }
}
