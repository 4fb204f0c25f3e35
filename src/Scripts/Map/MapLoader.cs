using System;
using System.Collections;
using SaveGame;
using UnityEngine;

// Loads the map scene once the config and the save game are loaded and privacy consent is given: draws the active set with
// its missions, shows the map's UI (hidden while loading: it reads the save game), presents again the menus that were
// open before the battle, runs the discounts, opens the menu a battle asked for and the rank menu while a rank's reward
// waits.
public class MapLoader : MonoBehaviour
{
    public enum RequestedMenu
    {
        None,
        LeaderboardMenu,
        TeamMenu,
        BusUpgradeMenu,
        TimeBoxesMenu,
        ShopMenu
    }

    private static RequestedMenu requestedMenu = RequestedMenu.None;

    public bool IsLoaded { get; private set; }

    // The menu to open when the map has loaded next.
    public static void RequestMenu(RequestedMenu menu)
    {
        requestedMenu = menu;
    }

    private IEnumerator Start()
    {
        while (!ConfigAndDateLoader.Instance.IsConfigLoaded || !SaveGameService.Instance.IsLoaded)
            yield return null;

        // A player without consent (new, or who withdrew it) gives it first; the menu stays locked on accept until the map shows.
        PrivacyAcceptMenu privacyMenu = null;
        if (PrivacyManager.Instance.PrivacyState == PrivacyManager.State.NeedAccept)
        {
            var accepted = false;
            Action onAccepted = () => accepted = true;
            PrivacyManager.Instance.Accepted += onAccepted;
            privacyMenu = MenuManager.Instance.Present<PrivacyAcceptMenu>(m => m.Init(PrivacyAcceptMenu.Mode.LockMenuOnAccept));
            while (!accepted)
                yield return null;
            PrivacyManager.Instance.Accepted -= onAccepted;
        }

        MarkWonMissionTapped();

        var drawing = SetManager.Instance.CoChangeSet(SetManager.Instance.ActiveSet, null, true);
        while (drawing.MoveNext())
            yield return null;

        MapController.Instance.ToggleUI(MapController.MapUIStates.Default);
        if (privacyMenu != null)
        {
            privacyMenu.Unlock();
            privacyMenu.RaiseMenuClosed();
        }
        MenuManager.Instance.RestoreMenusState();
        DiscountsManager.Instance.ProcessDiscounts(Discount.ProcessReasons.MapLoader);
        PresentRequestedMenu();
        IsLoaded = true;
        MapController.Instance.PresentRankGainedMenu();

        // The quests that came while the map was loading appear on its panels, once the shown panels have made their buttons.
        yield return null;
        foreach (var panel in MapController.Instance.QuestsPanels)
            panel.StartCoroutine(panel.CoAnimateCompletedAndNewQuests());
    }

    // A mission won for the first time opens its tile; the map draws it last and animates it.
    private static void MarkWonMissionTapped()
    {
        var missionId = MissionsStorage.Instance.MissionIdToGiveReward;
        var data = MissionsStorage.Instance.GetMissionData(missionId, false);
        if (missionId != 0 && data != null && data.Wins == 1)
            TilesStorage.Instance.CellCollection.AddTappedTileByMissionId(missionId);
    }

    private static void PresentRequestedMenu()
    {
        var menu = requestedMenu;
        requestedMenu = RequestedMenu.None;
        switch (menu)
        {
            case RequestedMenu.LeaderboardMenu:
                MenuManager.Instance.Present<WeeklyEventMenu>();
                break;
            case RequestedMenu.TeamMenu:
                MenuManager.Instance.Present<TeamMenu>(m => m.Init());
                break;
            case RequestedMenu.BusUpgradeMenu:
                MenuManager.Instance.Present<BusUpgradeMenu>();
                break;
            case RequestedMenu.TimeBoxesMenu:
                MenuManager.Instance.Present<TimeBoxesMenu>(m => m.Init());
                break;
            case RequestedMenu.ShopMenu:
                MenuManager.Instance.Present<AssistantPackShopMenu>(m => m.Init(AssistantPackShopMenu.OpenState.ShopButton, false));
                break;
        }
    }
}
