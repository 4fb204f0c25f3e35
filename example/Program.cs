using System;
using System.IO;
using System.Linq;
using Headless;
using UnityEngine.UI;

// Starts the game in its first scene, "Starter", runs frames until the map has loaded, then prints the missions that the
// map drew: id, name, its cell's colour (PreGreen and up: shown) and status (Free: it can be tapped), stars won.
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
        var loaded = RunToMap(maxFrames);
        if (loaded)
        {
            Console.WriteLine("Loading done in \"Map\" after " + UnityEngine.Time.frameCount + " frames");
            var cells = TilesStorage.Instance.CellCollection;
            foreach (var mission in cells.MainTiles.Select(c => c.MapObject).OfType<MissionPrefab>().OrderBy(m => m.MissionId))
            {
                var cell = cells.GetCellByMission(mission.MissionId);
                Console.WriteLine("mission " + mission.MissionId + " \"" + LocalizationManager.Instance.Get("mission.id" + mission.MissionId) + "\": "
                    + cell.CellColor + ", " + cell.CellStatus + ", stars " + MissionsStorage.Instance.GetMissionData(mission.MissionId, true).Stars);
            }
        }
        else
        {
            Console.WriteLine("The map did not load in " + maxFrames + " frames");
        }
        UnityEngine.Application.Quit();
        return loaded ? 0 : 1;
    }

    // Whether the start asked for privacy consent (a fresh device, or consent withdrawn) and the player gave it.
    public static bool PrivacyAsked { get; private set; }

    // Runs frames until the map has loaded; when the start asks for privacy consent first, the player gives it: ticks the
    // box, taps OK.
    public static bool RunToMap(int maxFrames)
    {
        Func<bool> mapLoaded = () => MapController.Instance != null && MapController.Instance.MapLoader.IsLoaded;
        Func<PrivacyAcceptMenu> privacy = () => MenuManager.Instance != null ? MenuManager.Instance.CurrentMenu as PrivacyAcceptMenu : null;
        if (Engine.RunUntil(() => mapLoaded() || privacy() != null, maxFrames) && privacy() != null)
        {
            var toggle = Scenes.Get<PrefabInstance>(privacy(), "prefabInstanceToggle").GetInstance<Toggle>();
            toggle.isOn = true;
            Scenes.Get<GreenButton>(privacy(), "buttonOk").onClick.Invoke();
            PrivacyAsked = true;
            Console.WriteLine("Privacy consent asked: ticked \"" + toggle.GetComponentInChildren<TextV2>().text + "\", tapped OK: "
                + PrivacyManager.Instance.PrivacyState);
        }
        return Engine.RunUntil(mapLoaded, maxFrames);
    }
}
