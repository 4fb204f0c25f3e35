/*
 * Drives the weekly event menu's bottom bar from the event manager's state: which start or sign-in
 * button shows and which leaderboard tab is selected. Awake sets the texts and wires the tab
 * buttons once. OnEnable subscribes to the manager, leaderboard and Facebook changes, and
 * OnDisable drops the same handlers; each handler just reruns Refresh. The start and sign-in
 * clicks are left to the owner, who listens through the exposed onClick events and fills in the
 * cost through SetStartCost.
 */
using Leaderboards;
using UnityEngine;
using UnityEngine.UI;

// The weekly event menu's bottom: the start buttons (free or paid), the sign-in buttons and the overall and friends tabs.
public class WeeklyEventBottomPanel : MonoBehaviour
{
    [SerializeField] private Button paidStartButton;
    [SerializeField] private Button freeStartButton;
    [SerializeField] private Button gcLoginButton;
    [SerializeField] private Button fbLoginButton;
    [SerializeField] private Button overallButton;
    [SerializeField] private Button friendsButton;
    [SerializeField] private CostNameplate startCost;
    [SerializeField] private TextV2 freeStartText;
    [SerializeField] private TextV2 gcLoginText;
    [SerializeField] private TextV2 fbLoginText;
    [SerializeField] private TextV2 overallText;
    [SerializeField] private TextV2 friendsText;

    /// <summary>
    /// Reset to the overall tab on every enable. The tab buttons flip it, and Refresh reads it for
    /// the Facebook button.
    /// </summary>
    private bool isFriendsTabSelected;

    public Button.ButtonClickedEvent OnPaidStartButtonClicked => paidStartButton.onClick;

    public Button.ButtonClickedEvent OnFreeStartButtonClicked => freeStartButton.onClick;

    public Button.ButtonClickedEvent OnGCLoginButtonClicked => gcLoginButton.onClick;

    public Button.ButtonClickedEvent OnFBLoginButtonClicked => fbLoginButton.onClick;

    public Button.ButtonClickedEvent OnOverallButtonClicked => overallButton.onClick;

    public Button.ButtonClickedEvent OnFriendsButtonClicked => friendsButton.onClick;

    /// <summary>
    /// Hands out the nameplate itself, so the owner can set the paid start's price.
    /// </summary>
    public CostNameplate SetStartCost => startCost;

    private void Awake()
    {
        freeStartText.text = LocalizationManager.Instance.Get("gui.btn.play");
        gcLoginText.text = LocalizationManager.Instance.Get("weeklyevent.menu.gcLogin");
        fbLoginText.text = LocalizationManager.Instance.Get("weeklyevent.menu.fbLogin");
        overallText.text = LocalizationManager.Instance.Get("weeklyevent.menu.overall");
        friendsText.text = LocalizationManager.Instance.Get("weeklyevent.menu.friends");

        // Only the tab switch is handled here; any other listeners on these buttons come from
        // outside through the On...Clicked properties.
        overallButton.onClick.AddListener(() => SelectTab(false));
        friendsButton.onClick.AddListener(() => SelectTab(true));
    }

    private void OnEnable()
    {
        isFriendsTabSelected = false;

        WeeklyEventManager.Instance.MeUpdated += Refresh;
        WeeklyEventManager.Instance.EventData.EventStateChanged += OnEventStateChanged;
        LeaderboardService.Instance.AuthenticationChanged += Refresh;
        FacebookManager.FbLogin.SessionStateChanged += OnFbSessionStateChanged;

        Refresh();
    }

    /// <summary>
    /// Must remove exactly the handlers OnEnable added, or a disabled panel keeps refreshing on
    /// events.
    /// </summary>
    private void OnDisable()
    {
        WeeklyEventManager.Instance.MeUpdated -= Refresh;
        WeeklyEventManager.Instance.EventData.EventStateChanged -= OnEventStateChanged;
        LeaderboardService.Instance.AuthenticationChanged -= Refresh;
        FacebookManager.FbLogin.SessionStateChanged -= OnFbSessionStateChanged;
    }

    private void SelectTab(bool friends)
    {
        isFriendsTabSelected = friends;
        Refresh();
    }

    private void OnEventStateChanged(WeeklyEventData.EventStates state)
    {
        Refresh();
    }

    private void OnFbSessionStateChanged(FbLogin.LoginState state)
    {
        Refresh();
    }

    private void Refresh()
    {
        WeeklyEventManager manager = WeeklyEventManager.Instance;
        bool isActive = manager.EventData.EventState == WeeklyEventData.EventStates.Active;
        bool needLogin = manager.CommuncationHelper.IsOnlyLightRequestAvailable();
        // The start is free while the player has no record yet, or until Attempt reaches
        // FreeAttempts. With FreeAttempts 2, attempts 0 and 1 are free and attempt 2 shows the
        // paid button.
        bool isFree = manager.Me == null || manager.Me.Attempt < manager.EventData.FreeAttempts;

        // While the event is active, exactly one of the paid start, free start and GC login
        // buttons shows; when it isn't active, none of them do.
        paidStartButton.gameObject.SetActive(isActive && !needLogin && !isFree);
        freeStartButton.gameObject.SetActive(isActive && !needLogin && isFree);
        gcLoginButton.gameObject.SetActive(isActive && needLogin);
        fbLoginButton.gameObject.SetActive(isFriendsTabSelected && FacebookManager.FbLogin.State != FbLogin.LoginState.LoggedIn);

        // The selected tab's button is disabled, so only the other tab can be clicked.
        overallButton.interactable = isFriendsTabSelected;
        friendsButton.interactable = !isFriendsTabSelected;
    }
}
