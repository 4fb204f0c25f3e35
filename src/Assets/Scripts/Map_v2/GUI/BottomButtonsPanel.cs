/*
 * Connects the map's bottom buttons to the menus they open through MenuManager, and exposes some
 * of the buttons to other code as targets. Every menu is presented with HideAllMenus, so it
 * replaces the whole normal menu stack. PVP and the Google Play button go through
 * LeaderboardService sign-in first.
 */
using UnityEngine;
using UnityEngine.UI;

// The map's bottom buttons: team, bus upgrade, shop, PVP, zombiepedia and Google Play; rewards fly into them, and their notifications show on them.
public class BottomButtonsPanel : MonoBehaviour
{
    [SerializeField] private Button teamButton;
    [SerializeField] private Button busUpgradeButton;
    [SerializeField] private Button shopButton;
    [SerializeField] private Button pvpButton;
    [SerializeField] private Button zombiepediaButton;
    [SerializeField] private Button googlePlayButton;
    /// <summary>
    /// Not wired to a click here; it is only exposed, through BuffsDestination.
    /// </summary>
    [SerializeField] private Button buffsDestination;
    [SerializeField] private UpgradeNotification upgradeNotification;

    public Button TeamButton { get { return teamButton; } }
    public Button BusUpgradeButton { get { return busUpgradeButton; } }
    public Button ShopButton { get { return shopButton; } }
    public Button BuffsDestination { get { return buffsDestination; } }
    public UpgradeNotification UpgradeNotification { get { return upgradeNotification; } }

    private void Awake()
    {
        teamButton.onClick.AddListener(OnTeamButtonClicked);
        busUpgradeButton.onClick.AddListener(OnBusUpgradeButtonClicked);
        shopButton.onClick.AddListener(OnShopButtonClicked);
        pvpButton.onClick.AddListener(OnPVPButtonClicked);
        zombiepediaButton.onClick.AddListener(OnZombiepediaButtonClicked);
        googlePlayButton.onClick.AddListener(OnGooglePlayButtonClicked);
    }

    private void OnTeamButtonClicked()
    {
        MenuManager.Instance.Present<TeamMenu>(m => m.Init(), MenuManager.PresentMenuOptions.HideAllMenus);
    }

    private void OnBusUpgradeButtonClicked()
    {
        MenuManager.Instance.Present<BusUpgradeMenu>(null, MenuManager.PresentMenuOptions.HideAllMenus);
    }

    private void OnShopButtonClicked()
    {
        MenuManager.Instance.Present<AssistantPackShopMenu>(m => m.Init(AssistantPackShopMenu.OpenState.ShopButton, false),
            MenuManager.PresentMenuOptions.HideAllMenus);
    }

    private void OnPVPButtonClicked()
    {
        // The PVP menu itself is opened only when a fight is available; in every other state the
        // player sees PVPAvailableMenu, with no sign-in.
        if (PVPManager.Instance.PVPAvailabilityState == PVPManager.PVPAvailability.FightAvailable)
            AuthenticateAndShowPVPMenu();
        else
            MenuManager.Instance.Present<PVPAvailableMenu>(m => m.Init(), MenuManager.PresentMenuOptions.HideAllMenus);
    }

    private void OnZombiepediaButtonClicked()
    {
        MenuManager.Instance.Present<ZombiepediaMenu>(m => m.Init(), MenuManager.PresentMenuOptions.HideAllMenus);
    }

    // Play Games' sign-in, with its account chooser (the button's red mark is lit while signed out).
    private void OnGooglePlayButtonClicked()
    {
        // Nothing follows the sign-in; the callback is empty.
        Leaderboards.LeaderboardService.Instance.AuthenticateWithUI(() => { });
    }

    // PVP needs the platform's sign-in (Game Center, Play Games): signs in first if needed.
    public void AuthenticateAndShowPVPMenu()
    {
        // The PVP menu is presented from the callback, so it opens only after the sign-in step
        // succeeds; otherwise the service shows its warning.
        Leaderboards.LeaderboardService.Instance.AuthenticateAndExecuteActionOrShowWarning(() =>
            MenuManager.Instance.Present<PVPMenu>(m => m.Init(), MenuManager.PresentMenuOptions.HideAllMenus));
    }

    public BalloonMessage CommonBalloonSpawn(string localizationKey, Transform parent, Corners.CornerType cornerType)
    {
        // The key is localized here, so callers pass keys, not display text.
        var text = LocalizationManager.Instance.Get(localizationKey);
        return MapController.Instance.BalloonMsgManager.SpawnBalloon(text, parent, cornerType, false, float.MinValue, false);
    }
}
