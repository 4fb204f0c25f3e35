using System.Collections.Generic;
using System.Linq;
using Headless;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Local notifications: with the player's permission, each one that the game schedules as the app goes to the background
// is handed to the device (on Android, AndroidNotificationManager over the Java bridge, which here only logs the call) and
// cancelled when the app comes back.
public class NotificationTests
{
    // Taps the time boxes' button of the map's quests panel (unless their menu shows) and the claim button of an open box.
    static CommonMenu ClaimAnOpenBox()
    {
        if (!(MenuManager.Instance.CurrentMenu is TimeBoxesMenu))
            MapController.Instance.QuestsPanels.SelectMany(p => p.GetComponentsInChildren<BaseQuestButton>()).FirstOrDefault(b => b.Type == BaseQuestButton.QuestType.TimeBoxes)?.Button.onClick.Invoke();
        var claim = MenuManager.Instance.CurrentMenu?.GetComponentsInChildren<TimeBoxesMenuPanel>().Select(p => p.transform.Find("buttonClaim")).FirstOrDefault(c => c.gameObject.activeInHierarchy);
        claim?.GetComponent<Button>().onClick.Invoke();
        return MenuManager.Instance.CurrentMenu;
    }

    [Fact]
    public void AllowedAtTheFourthTimeBoxTheyAreHandedToTheDeviceWhileTheAppIsPaused()
    {
        // A won mission's three stars bring the time boxes; without the player's permission nothing is scheduled.
        BattleTests.WinTheFirstBattle();
        var bridge = new List<string>();
        // The prefix is 31 characters long, so Substring(31) keeps only the call and its
        // arguments.
        Application.logMessageReceived += (text, stack, type) => { if (text.StartsWith("AndroidJava (no Java VM): null.")) bridge.Add(text.Substring(31)); };
        // A pause and resume before permission: nothing may reach the bridge.
        Engine.Pause(true);
        Engine.Pause(false);
        Assert.Empty(bridge);

        // The player claims the boxes as they open (a minute a frame) until the fourth claim asks, and allows.
        var step = Engine.FrameStep;
        // 60 seconds a frame, so the 600 frames below give ten hours of game time to open and
        // claim the boxes.
        Engine.FrameStep = 60;
        Assert.True(Engine.RunUntil(() => ClaimAnOpenBox() is NotificationMenu, 600));
        // Restored so the frames after this run at the usual rate.
        Engine.FrameStep = step;
        Host.Field<GreenButton>(MenuManager.Instance.CurrentMenu, "buttonYes").onClick.Invoke();
        // The calls logged during the claims are dropped, so only the pause's calls are compared.
        bridge.Clear();

        Engine.Pause(true);
        var now = ConfigAndDateLoader.Instance.NTPBasedDate;
        var scheduled = NotificationManager.Instance.Scheduled.ToList();
        Assert.Contains(scheduled, n => n.Type == NotificationType.ClaimTimeBox && n.FireDate > now);
        // Each call has the type's number, the product name, the text and the delay in whole
        // milliseconds from the time read at the pause, in the scheduled list's order.
        Assert.Equal(scheduled.Select(n => $"Schedule({(int)n.Type}, {Application.productName}, {n.AlertBody}, {Mathf.RoundToInt((float)(n.FireDate - now).TotalMilliseconds)}, )"), bridge);
        bridge.Clear();
        Engine.Pause(false);
        Assert.Empty(NotificationManager.Instance.Scheduled);
        // Distinct: a cancel logged more than once counts once; each scheduled type must be
        // cancelled.
        Assert.Equal(scheduled.Select(n => $"Cancel({(int)n.Type})"), bridge.Distinct());
    }
}
