/*
 * Drives the weekly event menu: Awake localizes the fixed labels, applies the theme for the
 * current event type and hooks up the bottom-panel buttons, while OnEnable and OnDisable add and
 * remove the same set of WeeklyEventManager handlers, so those handlers run only while the menu is
 * shown. Event state changes go through UpdateMenuView, which switches widgets per state and
 * redraws the global kills bar and tab panels through UpdateLeaderBoardCacheReferenses. A start
 * request shows the waiting overlay; the authorized callback then removes coins for a paid start
 * and StartBattle fades to black before loading the map for the event type.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

internal class WeeklyEventMenu : WindowMenu
{
    /// <summary>
    /// Full width of the kills bar filler in UI units and the upper clamp for it; a quarter of the
    /// goal gives a width of 320 * 0.25 = 80.
    /// </summary>
    private const int GlobalKillsCounterFillerWidth = 320;
    [SerializeField] private TextV2 timerText;
    [SerializeField] private Image barFiller;
    [SerializeField] private TextV2 globalKillsCounter;
    [SerializeField] private WeeklyEventMenuPanelsController panels;
    [SerializeField] private WeeklyEventMenuFriendsPanelsConstoller friendsPanels;
    [SerializeField] private TextV2 nickText;
    [SerializeField] private TextV2 bestText;
    [SerializeField] private TextV2 totalText;
    [SerializeField] private TextV2 friendsNickText;
    [SerializeField] private TextV2 friendsBestText;
    [SerializeField] private TextV2 friendsTotalText;
    [SerializeField] private TextV2 globalEventGoalText;
    [SerializeField] private TextV2 wallMart;
    [SerializeField] private WeeklyEventBottomPanel bottomPanel;
    [SerializeField] private RectTransform scrollContent;
    [SerializeField] private Animator animator;
    [SerializeField] private RawImage fadeFg;
    [SerializeField] private Image barBackground;
    [SerializeField] private Mask barMask;
    [SerializeField] private TextV2 eventResults;
    [SerializeField] private SpriteHolder heads;
    [SerializeField] private SpriteHolder eventIcons;
    [SerializeField] private Image headImage;
    [SerializeField] private Image blood;
    [SerializeField] private Image icon;
    [SerializeField] private Image iconLight;
    [SerializeField] private TextV2 noFriendsText;
    [SerializeField] private TextV2 infoText;
    [SerializeField] private GameObject infoPanel;
    [SerializeField] private GameObject noFriendsPanel;
    [SerializeField] private RectTransform commonHead;
    [SerializeField] private WeeklyEventMenuXmasHead xmasHead;

    /// <summary>
    /// Used both to reset the scroll content to (0, 0) and as the y of the filler's sizeDelta, so
    /// the filler's height comes from its anchors.
    /// </summary>
    private const int ScrollContentDefaultPosition = 0;
    /// <summary>
    /// These prefix and format strings stay empty until Awake loads them from localization.
    /// </summary>
    private string timeLeftPrefix = string.Empty;
    private string timeToStartPrefix = string.Empty;
    private string timeToClaimReward = string.Empty;
    private string eventResultsText = string.Empty;
    /// <summary>
    /// Starts at Xmas, so the first OnEnable calls SetTheme again unless the current event is Xmas;
    /// after that SetTheme runs only when the event type has changed since the last time the menu
    /// was shown.
    /// </summary>
    private WeeklyEventManager.EventTypes lastEventType = WeeklyEventManager.EventTypes.Xmas;

    /// <summary>
    /// Picks the label shown before the countdown in the timer text from the current event state;
    /// Inactive gets no prefix.
    /// </summary>
    private string ActivePrefix
    {
        get
        {
            switch (WeeklyEventManager.Instance.EventData.EventState)
            {
                case WeeklyEventData.EventStates.Active:
                    return this.timeLeftPrefix;
                case WeeklyEventData.EventStates.RewardWaiting:
                    return this.timeToClaimReward;
                case WeeklyEventData.EventStates.Inactive:
                    return string.Empty;
                case WeeklyEventData.EventStates.Preparation:
                    return this.timeToStartPrefix;
                default:
                    // Any EventStates value not listed above throws, which breaks the timer text
                    // update.
                    throw new System.Exception();
            }
        }
    }

    /// <summary>
    /// Gives the caller nothing to restore: both callbacks are null and stopSavingState is false.
    /// </summary>
    public override void SaveState(
        out System.Action<CommonMenu> initializer,
        out System.Action<CommonMenu> actionAfterPresent,
        out bool stopSavingState)
    {
        initializer = null;
        actionAfterPresent = null;
        stopSavingState = false;
    }

    #region MonoBehaviour

    protected override void Awake()
    {
        base.Awake();

        // The full-screen close button closes the menu the same way CloseWeeklyEventMenu does.
        this.FullscreenCloseButtonClicked.AddListener(this.RaiseMenuClosed);

        // Format string whose {0} is later filled with TotalUsers in
        // UpdateLeaderBoardCacheReferenses.
        this.eventResultsText = LocalizationManager.Instance.Get("gui.menu.weeklyEvent.main.eventResult");

        this.nickText.text = LocalizationManager.Instance.Get("weeklyevent.menu.nick");
        this.bestText.text = LocalizationManager.Instance.Get("weeklyevent.menu.best");
        this.totalText.text = LocalizationManager.Instance.Get("weeklyevent.menu.total");

        this.friendsNickText.text = LocalizationManager.Instance.Get("weeklyevent.menu.nick");
        this.friendsBestText.text = LocalizationManager.Instance.Get("weeklyevent.menu.best");
        this.friendsTotalText.text = LocalizationManager.Instance.Get("weeklyevent.menu.total");

        this.noFriendsText.text = LocalizationManager.Instance.Get("gui.menu.weeklyEvent.main.noFriends");

        this.timeLeftPrefix = LocalizationManager.Instance.Get("weeklyevent.menu.timeLeft");
        this.timeToStartPrefix = LocalizationManager.Instance.Get("weeklyevent.menu.timeToStart");
        this.timeToClaimReward = LocalizationManager.Instance.Get("weeklyevent.menu.timeToClaimReward");

        // The head is chosen here only, not in SetTheme, so it reflects the Xmas check made when
        // the menu was created.
        if (WeeklyEventManager.Instance.ItsTimeToXmas())
        {
            this.commonHead.gameObject.SetActive(false);
            this.xmasHead.gameObject.SetActive(true);
        }
        else
        {
            this.commonHead.gameObject.SetActive(true);
            this.xmasHead.gameObject.SetActive(false);
        }

        // From here to the color setup this repeats SetTheme; a change to one block must be made
        // in the other too.
        this.globalEventGoalText.text = string.Format(
            "{0}: {1}",
            LocalizationManager.Instance.Get("weeklyevent.menu.globalEventGoal"),
            NumberUtils.GetGroupSeparatedNumber(WeeklyEventManager.Instance.EventData.KillsToComplete));

        // The key is built from the enum name, so the Rage type reads "weeklyevent.menu.RageInfo".
        this.infoText.text =
            LocalizationManager.Instance.Get("weeklyevent.menu." + WeeklyEventManager.Instance.EventData.EventType +
                                             "Info");

        // Banner sprites are looked up by enum name plus "_banner", for example "Rage_banner".
        this.headImage.sprite = this.heads.GetSprite(WeeklyEventManager.Instance.EventData.EventType + "_banner");

        string holder = string.Empty;
        // Icon priority: the Halloween season wins over the Xmas season, which wins over the Rage
        // type, so a Rage event during Xmas gets the "xmas" icon but still gets the Rage light
        // below.
        if (WeeklyEventManager.Instance.ItsTimeToHalloween())
        {
            holder = "halloween";
        }
        else if (WeeklyEventManager.Instance.ItsTimeToXmas())
        {
            holder = "xmas";
        }
        else if (WeeklyEventManager.Instance.EventData.EventType == WeeklyEventManager.EventTypes.Rage)
        {
            holder = "rage";
        }
        else
        {
            holder = "common";
        }

        this.iconLight.gameObject.SetActive(WeeklyEventManager.Instance.EventData.EventType == WeeklyEventManager.EventTypes.Rage);
        this.icon.sprite = this.eventIcons.GetSprite(holder);

        // Each event type needs an entry in each Colors table used here, or the dictionary lookup
        // throws.
        this.globalKillsCounter.color = Colors.WeeklyEventPrimaryColors[WeeklyEventManager.Instance.EventData.EventType];
        // Resizes the icon to the sprite just assigned, since the icon sprites can differ in size.
        this.icon.SetNativeSize();
        this.blood.color = Colors.WeeklyEventMenuBloodColors[WeeklyEventManager.Instance.EventData.EventType];
        this.wallMart.text = LocalizationManager.Instance.Get("weeklyevent.menu." + WeeklyEventManager.Instance.EventData.EventType);
        this.wallMart.color = Colors.WeeklyEventPrimaryColors[WeeklyEventManager.Instance.EventData.EventType];

        this.timerText.color = Colors.WeeklyEventColors[WeeklyEventManager.Instance.EventData.EventType];
        this.globalEventGoalText.color = Colors.WeeklyEventColors[WeeklyEventManager.Instance.EventData.EventType];
        this.eventResults.color = Colors.WeeklyEventColors[WeeklyEventManager.Instance.EventData.EventType];

        // Paid start: stops if TrySpendCurrency with the start cost in coins returns false;
        // otherwise it shows the waiting overlay and requests the battle, whose result arrives
        // through StartEventBattleAuthorized or StartEventBattleAuthorizeFail.
        this.bottomPanel.OnPaidStartButtonClicked.AddListener(() =>
        {
            if (!Billing.ShopUtils.TrySpendCurrency(new QuestReward
            {
                Currencies =
                      {
                        [InGameCurrencies.Coins] = WeeklyEventManager.Instance.EventData.StartCost
                      }
            }, true, false))
            {
                return;
            }

            this.Instance_StartWaitingIndicator();

            WeeklyEventManager.Instance.RequestStartEventBattle();
        });

        // Free start turns off IsAllowedToWriteLocalOnSync before the request; the failure handler
        // turns it back on.
        this.bottomPanel.OnFreeStartButtonClicked.AddListener(() =>
        {
            this.Instance_StartWaitingIndicator();
            SyncManager.Instance.IsAllowedToWriteLocalOnSync = false;

            WeeklyEventManager.Instance.RequestStartEventBattle();
        });
        // Only triggers authentication; the action passed to run afterwards is empty.
        this.bottomPanel.OnGCLoginButtonClicked.AddListener(() =>
            Leaderboards.LeaderboardService.Instance.AuthenticateAndExecuteActionOrShowWarning(() => { }));
        this.bottomPanel.OnFBLoginButtonClicked.AddListener(() =>
        {
            FacebookManager.FbLogin.LoginWithDefaultReadPermissions()
                ;
        });

        // Overall tab: shows the leaderboard panels when there are top entries or the player has
        // at least one attempt, otherwise the info panel, and hides both friends views.
        this.bottomPanel.OnOverallButtonClicked.AddListener(delegate
        {
            if (WeeklyEventManager.Instance.Top != null && WeeklyEventManager.Instance.Top.Length > 0
                || WeeklyEventManager.Instance.Me != null && WeeklyEventManager.Instance.Me.Attempt > 0
                )
            {
                this.panels.gameObject.SetActive(true);
            }
            else
            {
                this.infoPanel.gameObject.SetActive(true);
            }

            friendsPanels.gameObject.SetActive(false);
            this.noFriendsPanel.gameObject.SetActive(false);
        });

        // Friends tab: shows the friends list when there is at least one friend result, otherwise
        // the no-friends panel, and hides both overall views.
        this.bottomPanel.OnFriendsButtonClicked.AddListener(delegate
        {
            if (WeeklyEventManager.Instance.FbFriendsResults != null && WeeklyEventManager.Instance.FbFriendsResults.Count > 0)
            {
                friendsPanels.gameObject.SetActive(true);
            }
            else
            {
                this.noFriendsPanel.gameObject.SetActive(true);
            }

            this.infoPanel.gameObject.SetActive(false);
            this.panels.gameObject.SetActive(false);
        });

        // Subscribed in Awake and removed in OnDestroy, unlike the manager events, so it also
        // fires while the menu is disabled.
        FacebookManager.FbLogin.SessionStateChanged += OnFBSessionStateChanged;
    }

    /// <summary>
    /// Repeats the theme setup from Awake, without the head choice or the listeners, for an event
    /// type that changed after the menu was created.
    /// </summary>
    private void SetTheme()
    {
        this.globalEventGoalText.text = string.Format(
            "{0}: {1}",
            LocalizationManager.Instance.Get("weeklyevent.menu.globalEventGoal"),
            NumberUtils.GetGroupSeparatedNumber(WeeklyEventManager.Instance.EventData.KillsToComplete));

        this.infoText.text =
            LocalizationManager.Instance.Get("weeklyevent.menu." + WeeklyEventManager.Instance.EventData.EventType +
                                             "Info");

        this.headImage.sprite = this.heads.GetSprite(WeeklyEventManager.Instance.EventData.EventType + "_banner");

        string holder = string.Empty;
        if (WeeklyEventManager.Instance.ItsTimeToHalloween())
        {
            holder = "halloween";
        }
        else if (WeeklyEventManager.Instance.ItsTimeToXmas())
        {
            holder = "xmas";
        }
        else if (WeeklyEventManager.Instance.EventData.EventType == WeeklyEventManager.EventTypes.Rage)
        {
            holder = "rage";
        }
        else
        {
            holder = "common";
        }

        this.iconLight.gameObject.SetActive(WeeklyEventManager.Instance.EventData.EventType == WeeklyEventManager.EventTypes.Rage);
        this.icon.sprite = this.eventIcons.GetSprite(holder);

        this.globalKillsCounter.color = Colors.WeeklyEventPrimaryColors[WeeklyEventManager.Instance.EventData.EventType];
        this.icon.SetNativeSize();
        this.blood.color = Colors.WeeklyEventMenuBloodColors[WeeklyEventManager.Instance.EventData.EventType];
        this.wallMart.text = LocalizationManager.Instance.Get("weeklyevent.menu." + WeeklyEventManager.Instance.EventData.EventType);
        this.wallMart.color = Colors.WeeklyEventPrimaryColors[WeeklyEventManager.Instance.EventData.EventType];
        this.timerText.color = Colors.WeeklyEventColors[WeeklyEventManager.Instance.EventData.EventType];
        this.globalEventGoalText.color = Colors.WeeklyEventColors[WeeklyEventManager.Instance.EventData.EventType];
        this.eventResults.color = Colors.WeeklyEventColors[WeeklyEventManager.Instance.EventData.EventType];
    }

    /// <summary>
    /// Pairs with the Facebook subscription made in Awake.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        FacebookManager.FbLogin.SessionStateChanged -= OnFBSessionStateChanged;
    }

    /// <summary>
    /// After a Facebook login change, switches back to the overall leaderboard when it has entries,
    /// so the friends list built for the earlier session is no longer shown.
    /// </summary>
    private void OnFBSessionStateChanged(FbLogin.LoginState state)
    {
        if (WeeklyEventManager.Instance.Top != null && WeeklyEventManager.Instance.Top.Length > 0
            || WeeklyEventManager.Instance.Me != null && WeeklyEventManager.Instance.Me.Attempt > 0
            )
        {
            this.panels.gameObject.SetActive(true);
            friendsPanels.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Handlers are subscribed before the leaderboard and friend requests so they are in place when
    /// the responses raise events, and the closing UpdateMenuView call sets the widgets for the
    /// current state right away.
    /// </summary>
    private void OnEnable()
    {
        WeeklyEventManager.Instance.LeaderBoardMenuShown();

        if (WeeklyEventManager.Instance.ItsTimeToXmas())
        {
            SoundManager.Instance.TryPlayOn<SoundsMap>(m => m.XmasBells());
        }

        if (this.lastEventType != WeeklyEventManager.Instance.EventData.EventType)
        {
            this.lastEventType = WeeklyEventManager.Instance.EventData.EventType;
            this.SetTheme();
        }

        // Refreshed on each show because the start cost comes from the current event data.
        this.bottomPanel.SetStartCost.SetCost(InGameCurrencies.Coins, WeeklyEventManager.Instance.EventData.StartCost);

        // Each subscription here is removed in OnDisable; a handler added here without a matching
        // removal there stays attached after the menu closes.
        WeeklyEventManager.Instance.MeUpdated += this.WeeklyEventManager_MeUpdated;
        WeeklyEventManager.Instance.TopUpdated += WeeklyEventManager_TopUpdated;
        WeeklyEventManager.Instance.StartEventBattleAuthorized += WeeklyEventManager_StartEventBattleAuthorized;
        WeeklyEventManager.Instance.StartEventBattleAuthorizeFail += WeeklyEventManager_StartEventBattleFailed;
        WeeklyEventManager.Instance.EventData.TimerUpdated += EventData_TimerUpdated;
        WeeklyEventManager.Instance.EventData.EventStateChanged += this.UpdateMenuView;
        WeeklyEventManager.Instance.StartWaitingIndicator += this.Instance_StartWaitingIndicator;
        WeeklyEventManager.Instance.StopWaitingIndicator += this.Instance_StopWaitingIndicator;
        WeeklyEventManager.Instance.GiveRewardForParticipationInEvent += this.Instance_GiveRewardForParticipationInEvent;
        WeeklyEventManager.Instance.CloseWeeklyEventMenu += this.Instance_CloseWeeklyEventMenu;

        WeeklyEventManager.Instance.RequestLeaderBoardInfo();

        FacebookManager.FbFriends.LoadFriendList();

        this.UpdateMenuView(WeeklyEventManager.Instance.EventData.EventState);
    }

    private void Instance_CloseWeeklyEventMenu()
    {
        this.RaiseMenuClosed();
    }

    /// <summary>
    /// Opens the reward menu with the player's position and the global kill count from the manager.
    /// </summary>
    private void Instance_GiveRewardForParticipationInEvent(int position, int globalKills)
    {
        MenuManager.Instance.Present<WeeklyEventRewardMenu>(m => m.Init(position, globalKills), MenuManager.PresentMenuOptions.None);
    }

    /// <summary>
    /// Undoes the free-start setup: local writes on sync are allowed again and the waiting overlay
    /// is hidden.
    /// </summary>
    private void WeeklyEventManager_StartEventBattleFailed()
    {
        SyncManager.Instance.IsAllowedToWriteLocalOnSync = true;
        this.Instance_StopWaitingIndicator();
    }

    private void OnDisable()
    {
        // Stops the bells every time the menu hides, whether or not they were started; skipped
        // when there is no SoundManager instance.
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.TryPlayOn<SoundsMap>(m => m.StopXmasBells());
        }

        WeeklyEventManager.Instance.MeUpdated -= this.WeeklyEventManager_MeUpdated;
        WeeklyEventManager.Instance.TopUpdated -= WeeklyEventManager_TopUpdated;
        WeeklyEventManager.Instance.StartEventBattleAuthorized -= WeeklyEventManager_StartEventBattleAuthorized;
        WeeklyEventManager.Instance.StartEventBattleAuthorizeFail -= WeeklyEventManager_StartEventBattleFailed;
        WeeklyEventManager.Instance.EventData.TimerUpdated -= EventData_TimerUpdated;
        WeeklyEventManager.Instance.EventData.EventStateChanged -= this.UpdateMenuView;
        WeeklyEventManager.Instance.StartWaitingIndicator -= this.Instance_StartWaitingIndicator;
        WeeklyEventManager.Instance.StopWaitingIndicator -= this.Instance_StopWaitingIndicator;
        WeeklyEventManager.Instance.GiveRewardForParticipationInEvent -= this.Instance_GiveRewardForParticipationInEvent;
        WeeklyEventManager.Instance.CloseWeeklyEventMenu -= this.Instance_CloseWeeklyEventMenu;
    }

    /// <summary>
    /// The waiting indicator is the fadeFg overlay plus an animator state; stopping hides the
    /// overlay and returns the animator to idle.
    /// </summary>
    private void Instance_StopWaitingIndicator()
    {
        this.fadeFg.gameObject.SetActive(false);
        animator.Play(ClipData.HashIdle);
    }

    private void Instance_StartWaitingIndicator()
    {
        this.fadeFg.gameObject.SetActive(true);
        animator.Play(ClipData.HashGreen);
    }

    /// <summary>
    /// Moves fadeFg under the menu's parent, keeping its world position, and makes it the last
    /// sibling so it draws over the menu, then fades it to full alpha over 0.5 s before loading the
    /// map.
    /// </summary>
    private void StartBattle()
    {
        this.fadeFg.transform.SetParent(this.transform.parent, true);
        this.fadeFg.transform.SetAsLastSibling();
        this.fadeFg.gameObject.SetActive(true);

        this.fadeFg
            .DOFade(1f, 0.5f)
            .SetEase(Ease.OutQuad)
            .OnComplete(() =>
            {
                switch (WeeklyEventManager.Instance.EventData.EventType)
                {
                    case WeeklyEventManager.EventTypes.CornFarm:
                        MapController.Instance.LoadCornFarmEvent();
                        break;
                    case WeeklyEventManager.EventTypes.WallMart:
                        MapController.Instance.LoadWallMartEvent();
                        break;
                    case WeeklyEventManager.EventTypes.Rage:
                        MapController.Instance.LoadRageEvent();
                        break;
                    case WeeklyEventManager.EventTypes.Xmas:
                        MapController.Instance.LoadXmasEvent();
                        break;
                    // Any event type without its own loader falls back to LoadBattle with null.
                    default:
                        MapController.Instance.LoadBattle(null);
                        break;
                }
            });
    }
    #endregion

    #region WeeklyEventManager Callbacks

    /// <summary>
    /// Coins are removed here only when the start was not free, then the fade and map load begin.
    /// </summary>
    private void WeeklyEventManager_StartEventBattleAuthorized(bool free)
    {
        if (!free)
        {
            MoneyManager.Instance.RemoveCurrency(
                InGameCurrencies.Coins,
                 WeeklyEventManager.Instance.EventData.StartCost);
        }

        this.StartBattle();
    }

    /// <summary>
    /// Called on each timer tick; the text is the state prefix, a colon, and the duration from
    /// GetDurationText.
    /// </summary>
    private void EventData_TimerUpdated(System.TimeSpan currentTime)
    {
        this.timerText.text = string.Format(
            "{0}: {1}", 
            ActivePrefix,
            TimeUtils.GetDurationText(currentTime, 2));
    }

    /// <summary>
    /// Does nothing when the manager says no reward menu is needed; otherwise waits WaitFor.Second
    /// and then opens the reward menu without an initializer.
    /// </summary>
    private IEnumerator CoShowRewardMenu()
    {
        if (!WeeklyEventManager.Instance.NeedShowRewardMenu)
        {
            yield break;
        }

        yield return WaitFor.Second;
        MenuManager.Instance.Present<WeeklyEventRewardMenu>(null, MenuManager.PresentMenuOptions.None);
    }

    /// <summary>
    /// Refreshes the leaderboard view first, then switches widgets by the state held in EventData:
    /// Active shows the timer, bar mask and goal; RewardWaiting and Inactive hide the timer and
    /// show the results text and blood; Preparation also hides the bar filler and the results text.
    /// </summary>
    private void UpdateMenuView(WeeklyEventData.EventStates state)
    {
        this.UpdateLeaderBoardCacheReferenses();

        switch (WeeklyEventManager.Instance.EventData.EventState)
        {
            case WeeklyEventData.EventStates.Active:

                this.timerText.gameObject.SetActive(true);
                this.barFiller.gameObject.SetActive(true);
                this.globalKillsCounter.gameObject.SetActive(true);
                this.barBackground.enabled = true;
                this.barMask.gameObject.SetActive(true);
                this.eventResults.gameObject.SetActive(false);
                this.globalEventGoalText.gameObject.SetActive(true);
                this.blood.gameObject.SetActive(false);
                break;

            case WeeklyEventData.EventStates.RewardWaiting:

                this.timerText.gameObject.SetActive(false);
                this.barFiller.gameObject.SetActive(true);
                this.globalKillsCounter.gameObject.SetActive(true);
                this.barBackground.enabled = false;
                this.barMask.gameObject.SetActive(false);
                this.eventResults.gameObject.SetActive(true);
                this.globalEventGoalText.gameObject.SetActive(false);
                this.blood.gameObject.SetActive(true);
                break;

            case WeeklyEventData.EventStates.Inactive:

                this.timerText.gameObject.SetActive(false);
                this.barFiller.gameObject.SetActive(true);
                this.globalKillsCounter.gameObject.SetActive(true);
                this.barBackground.enabled = false;
                this.barMask.gameObject.SetActive(false);
                this.eventResults.gameObject.SetActive(true);
                this.globalEventGoalText.gameObject.SetActive(false);
                this.blood.gameObject.SetActive(true);
                break;

            case WeeklyEventData.EventStates.Preparation:

                this.timerText.gameObject.SetActive(false);
                this.barFiller.gameObject.SetActive(false);
                this.globalKillsCounter.gameObject.SetActive(true);
                this.barBackground.enabled = false;
                this.barMask.gameObject.SetActive(false);
                this.eventResults.gameObject.SetActive(false);
                this.globalEventGoalText.gameObject.SetActive(true);
                this.blood.gameObject.SetActive(true);
                break;
        }

        // The reward is requested only for an authenticated leaderboard player, on every state
        // change and every show.
        if (Leaderboards.LeaderboardService.Instance.IsAuthenticated)
        {
            WeeklyEventManager.Instance.RequestReward();
        }
    }

    /// <summary>
    /// Both the player's entry and the top list feed the same view, so either update redraws all of
    /// it.
    /// </summary>
    private void WeeklyEventManager_MeUpdated()
    {
        this.UpdateLeaderBoardCacheReferenses();
    }

    private void WeeklyEventManager_TopUpdated()
    {
        this.UpdateLeaderBoardCacheReferenses();
    }
    #endregion

    /// <summary>
    /// Works out whether there are leaderboard entries, resets the view to the overall tab scrolled
    /// to the top, and sizes the kills bar by GlobalKills over KillsToComplete.
    /// </summary>
    private void UpdateLeaderBoardCacheReferenses()
    {
        var hasLeaderboardEntries =
            (WeeklyEventManager.Instance.Me != null && WeeklyEventManager.Instance.Me.Attempt > 0)
            || (WeeklyEventManager.Instance.Top != null && WeeklyEventManager.Instance.Top.Length > 0);

        // Float division: 250000 kills of a 1000000 goal gives 0.25; with a zero goal and positive
        // kills the ratio is infinity, which the clamp below caps at the full width.
        var killsPercent = (float)WeeklyEventManager.Instance.GlobalKills / WeeklyEventManager.Instance.EventData.KillsToComplete;
        // Fills the localized results format with the total number of users.
        this.eventResults.text = string.Format(this.eventResultsText, WeeklyEventManager.Instance.TotalUsers);

        // Each refresh drops back to the overall tab, so a friends view that is open is closed
        // when data arrives.
        this.infoPanel.gameObject.SetActive(!hasLeaderboardEntries);
        this.panels.gameObject.SetActive(hasLeaderboardEntries);
        this.friendsPanels.gameObject.SetActive(false);
        this.noFriendsPanel.gameObject.SetActive(false);
        this.scrollContent.anchoredPosition = new Vector2(ScrollContentDefaultPosition, ScrollContentDefaultPosition);
        // Example: a ratio of 1.5 gives 480, which the clamp below reduces to 320; a negative
        // ratio becomes 0.
        var fillerSize = new Vector2(GlobalKillsCounterFillerWidth * killsPercent, ScrollContentDefaultPosition);
        if (fillerSize.x < 0)
        {
            fillerSize.x = 0;
        }

        if (fillerSize.x > GlobalKillsCounterFillerWidth)
        {
            fillerSize.x = GlobalKillsCounterFillerWidth;
        }

        this.barFiller.rectTransform.sizeDelta = fillerSize;
        this.globalKillsCounter.text = NumberUtils.GetGroupSeparatedNumber(WeeklyEventManager.Instance.GlobalKills);
    }
}
