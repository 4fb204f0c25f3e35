using System;
using Headless;
using UnityEngine.UI;
using Xunit;

// Local notifications: scheduled when the app goes to the background (the device's service is not here: the manager
// keeps them), dropped when it comes back.
public class NotificationTests
{
    [Fact]
    public void PausedTheAppSchedulesWhenTheFuelIsFullOnlyWithThePlayersPermission()
    {
        Host.StartToMap();
        // Going to a mission's battle takes 5 fuel, given back one per 5 minutes.
        MapController.Instance.MapViewer.TapCell(TilesStorage.Instance.CellCollection.GetCellByMission(1));
        Host.Field<Button>(MenuManager.Instance.CurrentMenu, "buttonOk").onClick.Invoke();
        Engine.Pause(true);
        Assert.Empty(NotificationManager.Instance.Scheduled);
        Engine.Pause(false);

        // The game asks (as time boxes are claimed) and the player allows; it asks no more.
        NotificationManager.Instance.TryShowNotificationRequestMenu();
        var ask = Assert.IsType<NotificationMenu>(MenuManager.Instance.CurrentMenu);
        Host.Field<GreenButton>(ask, "buttonYes").onClick.Invoke();
        Assert.False(ask.IsShowing);
        NotificationManager.Instance.TryShowNotificationRequestMenu();
        Assert.False(ask.IsShowing);

        Engine.Pause(true);
        var fuel = Assert.Single(NotificationManager.Instance.Scheduled);
        Assert.Equal(NotificationType.StaminaFull, fuel.Type);
        Assert.Equal(LocalizationManager.Instance.Get("notification.staminaFull"), fuel.AlertBody);
        Assert.InRange(fuel.FireDate - ConfigAndDateLoader.Instance.NTPBasedDate, TimeSpan.FromMinutes(24), TimeSpan.FromMinutes(25));
        Engine.Pause(false);
        Assert.Empty(NotificationManager.Instance.Scheduled);
    }
}
