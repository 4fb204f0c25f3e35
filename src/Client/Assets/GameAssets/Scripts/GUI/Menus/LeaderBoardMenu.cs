/*
 * Runs the weekly event leaderboard window: it shows or hides its widgets based on the event state
 * and the player's attempt count, and it starts a free or coin-paid event battle. OnEnable hides
 * the map camera, subscribes to manager, event-data and leaderboard-service events, redraws the
 * view, and begins a login or data request. OnDisable restores the camera and removes the same
 * handlers, so the two lists must stay paired or handlers keep firing on a hidden menu. All data
 * updates go through UpdateLeaderBoardCacheReferenses. A start click shows the waiting indicator
 * and asks for authorization; the authorized callback charges coins if needed, fades out and loads
 * the battle.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Меню таблицы лидеров.
/// </summary>
internal class LeaderBoardMenu : WindowMenu
{
	[SerializeField]
	private TextV2 timerText;

	[SerializeField]
	private Image barFiller;

	[SerializeField]
	private TextV2 globalKillsCounter;

	[SerializeField]
	private Animator globalKillsBubblesAnimator;

	[SerializeField]
	private LeaderBoardMenuWaitingIndicator waitingIndicator;

	[SerializeField]
	private LeaderBoardMenuPanels panels;

	[SerializeField]
	private GameObject moneyBarPlace;

	[SerializeField]
	private Image backgroundImage;

	[SerializeField]
	private GameObject infoPanel;

	[SerializeField]
	private TextV2 infoText;

	/// <summary>
	/// Кнопка назад.
	/// </summary>
	[SerializeField]
	private TextV2 backButtonText;

	/// <summary>
	/// Текст получения бесплатных попыток.
	/// </summary>
	[SerializeField]
	private TextV2 freeTriesText;

	/// <summary>
	/// Кнопка старта.
	/// </summary>
	[SerializeField]
	private Button freeStartButton;

	/// <summary>
	/// Текст на кнопке старта.
	/// </summary>
	[SerializeField]
	private TextV2 freeStartButtonText;

	/// <summary>
	/// Localized label filled in Awake; UpdateLeaderBoardCacheReferenses puts it in front of the
	/// remaining/total free tries text.
	/// </summary>
	private string freeTriesLocalText = string.Empty;

	/// <summary>
	/// Кнопка старта.
	/// </summary>
	[SerializeField]
	private Button badgesStartButton;

	/// <summary>
	/// Стоимость.
	/// </summary>
	[SerializeField]
	private CostNameplate startCost;

	/// <summary>
	/// Текст попыток.
	/// </summary>
	[SerializeField]
	private TextV2 triesText;

	/// <summary>
	/// Текст лучше.
	/// </summary>
	[SerializeField]
	private TextV2 bestText;

	/// <summary>
	/// Текст итогов.
	/// </summary>
	[SerializeField]
	private TextV2 totalText;

	/// <summary>
	/// Localized in Awake and picked by ActivePrefix; timeLeftPrefix is used while the event is
	/// Active, timeToStartPrefix in every other state.
	/// </summary>
	private string timeLeftPrefix = string.Empty;

	private string timeToStartPrefix = string.Empty;

	/// <summary>
	/// Фон
	/// </summary>
	[SerializeField]
	private RawImage fadeFg;

	/// <summary>
	/// Set once in Awake; its IsAuthenticated value decides whether the start button area may be
	/// shown and whether data is requested at once or after a login.
	/// </summary>
	private Leaderboards.IGameCenter gameCenter;

	/// <summary>
	/// Place for the start button.
	/// </summary>
	[SerializeField]
	private RectTransform startButtonPlace;

	/// <summary>
	/// Скроллер
	/// </summary>
	[SerializeField]
	private ScrollRect scroller;

	/// <summary>
	/// Содержимое скроллера.
	/// </summary>
	[SerializeField]
	private RectTransform scrollContent;

	private const int GlobalKillsCounterFillerWidth = 400;

	private const int ScrollContentDefaultPosition = -60;

	private const int ZombiesBarHeight = 19;

	private const int HeadHeight = 116;

	private const int ButtonsPanelHeight = 56;

	[SerializeField]
	private RectTransform zombiesBar;

	[SerializeField]
	private RewardPanel rewardPanel;

	[SerializeField]
	private TextV2 playerLevelText;

	[SerializeField]
	private Button fullScreenCloseButton;

	[SerializeField]
	private RectTransform infoPanelContent;

	[SerializeField]
	private TextV2 worldTotalText;

	[SerializeField]
	private Toggle toggleInfo;

	[SerializeField]
	private BalloonMessage toggleInfoBalloonMessage;

	[SerializeField]
	private Button toggleInfoBalloonMessageBackground;

	/// <summary>
	/// Only the Active state gets the "time left" prefix; Inactive and Preparation both show "time
	/// to start".
	/// </summary>
	private string ActivePrefix
	{
		get
		{
			return ((WeeklyEventManager.Instance.EventData.EventState == WeeklyEventData.EventStates.Active) ? timeLeftPrefix : timeToStartPrefix);
		}
	}

	/// <summary>
	/// Returns no initializer, no post-present action and does not stop state saving, so restoring
	/// this menu runs no extra setup.
	/// </summary>
	public override void SaveState(out System.Action<CommonMenu> initializer, out System.Action<CommonMenu> actionAfterPresent, out bool stopSavingState)
	{
		initializer = null;
		actionAfterPresent = null;
		stopSavingState = false;
	}

	/// <summary>
	/// Awake runs once per object, so the button listeners added here are not duplicated by
	/// repeated enable/disable cycles.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		freeStartButtonText.text = LocalizationManager.Instance.Get("gui.btn.play");
		backButtonText.text = LocalizationManager.Instance.Get("gui.btn.back");
		bestText.text = LocalizationManager.Instance.Get("weeklyevent.menu.best");
		totalText.text = LocalizationManager.Instance.Get("weeklyevent.menu.total");
		triesText.text = LocalizationManager.Instance.Get("weeklyevent.menu.tries");
		freeTriesLocalText = LocalizationManager.Instance.Get("weeklyevent.menu.freeTries");
		infoText.text = LocalizationManager.Instance.Get("weeklyevent.menu.eventInfo");
		playerLevelText.text = LocalizationManager.Instance.Get("weeklyevent.menu.playerLevel");
		timeLeftPrefix = LocalizationManager.Instance.Get("weeklyevent.menu.timeLeft");
		timeToStartPrefix = LocalizationManager.Instance.Get("weeklyevent.menu.timeToStart");
		worldTotalText.text = LocalizationManager.Instance.Get("weeklyevent.menu.worldTotal");
		badgesStartButton.onClick.AddListener(OnBadgesStartButtonClicked);
		freeStartButton.onClick.AddListener(OnFreeStartButtonClicked);
		fullScreenCloseButton.onClick.AddListener(base.RaiseMenuClosed);
		// Scales the background to cover the screen, e.g. a 1920x1080 screen with ScaleFactor 2
		// and HUD zoom 1 gives sizeDelta 960x540 and scale 2.
		float num = 1f / ScreenUtils.GetZoomForHUD() * MapController.Instance.ScaleFactor;
		backgroundImage.rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height) / MapController.Instance.ScaleFactor;
		backgroundImage.transform.localScale = new Vector3(num, num, 1f);
		rewardPanel.Set(WeeklyEventManager.Instance.EventData.Reward, false, false);
		// The cast goes through object; if the leaderboard does not implement IGameCenter, this
		// throws InvalidCastException here in Awake.
		gameCenter = (Leaderboards.IGameCenter)(object)Leaderboards.LeaderboardService.Instance.Leaderboard;
		// Must run after infoText is localized above, because the balloon copies infoText.text.
		TuneToggleInfoBalloon();
		// Clicking the backdrop turns the toggle off, and the handler below then hides the
		// backdrop again.
		toggleInfoBalloonMessageBackground.onClick.AddListener(delegate
		{
			toggleInfo.isOn = false;
		});
		toggleInfo.onValueChanged.AddListener(delegate(bool x)
		{
			toggleInfoBalloonMessageBackground.gameObject.SetActive(x);
		});
	}

	/// <summary>
	/// Places the info balloon under the info toggle and lets a full-screen backdrop close it.
	/// </summary>
	private void TuneToggleInfoBalloon()
	{
		// GetWorldCorners needs a four-element array and fills it in the order bottom-left,
		// top-left, top-right, bottom-right.
		Vector3[] array = new Vector3[4];
		((RectTransform)toggleInfo.transform).GetWorldCorners(array);
		toggleInfoBalloonMessage.Init(Corners.CornerType.Top, infoText.text, false, false, false, false);
		toggleInfoBalloonMessage.OverrideChildAlignment(TextAnchor.UpperRight);
		// Corners 0 and 3 give the midpoint of the toggle's bottom edge, shifted by (20, 3) and
		// converted into the backdrop's local space.
		toggleInfoBalloonMessage.AnchoredPosition = toggleInfoBalloonMessageBackground.transform.InverseTransformPoint((array[0] + array[3]) / 2f + new Vector3(20f, 3f, 0f));
		((RectTransform)toggleInfoBalloonMessage.transform).anchoredPosition = new Vector2(106f, ((RectTransform)toggleInfoBalloonMessage.transform).anchoredPosition.y);
	}

	private void OnEnable()
	{
		// The camera is toggled only when the map controller and its camera still exist; Unity's
		// bool check is false for destroyed objects.
		if ((bool)MapController.Instance && (bool)MapController.Instance.MainCamera)
		{
			MapController.Instance.ToggleMainCamera(false);
		}
		WeeklyEventManager.Instance.LeaderBoardMenuShown();
		// The price is refreshed on every open, so a changed StartCost shows up without rebuilding
		// the menu.
		startCost.SetCost(InGameCurrencies.Coins, WeeklyEventManager.Instance.EventData.StartCost);
		WeeklyEventManager.Instance.MeUpdated += WeeklyEventManager_MeUpdated;
		WeeklyEventManager.Instance.TopUpdated += WeeklyEventManager_TopUpdated;
		WeeklyEventManager.Instance.StartEventBattleAuthorized += WeeklyEventManager_StartEventBattleAuthorized;
		WeeklyEventManager.Instance.StartEventBattleAuthorizeFail += WeeklyEventManager_StartEventBattleAuthorizeFail;
		WeeklyEventManager.Instance.EventData.TimerUpdated += EventData_TimerUpdated;
		WeeklyEventManager.Instance.EventData.EventStateChanged += UpdateMenuView;
		Leaderboards.LeaderboardService.Instance.AuthenticationChanged += GameCenter_AuthenticationChanged;
		WeeklyEventManager.Instance.StartWaitingIndicator += WeeklyEventManager_StartWaitingIndicator;
		WeeklyEventManager.Instance.StopWaitingIndicator += WeeklyEventManager_StopWaitingIndicator;
		// The state-change event fires only on changes, so the current state is drawn once by hand
		// here.
		UpdateMenuView(WeeklyEventManager.Instance.EventData.EventState);
		StartCoroutine(CoShowGameCenterLogin());
	}

	private void OnDisable()
	{
		if ((bool)MapController.Instance && (bool)MapController.Instance.MainCamera)
		{
			MapController.Instance.ToggleMainCamera(true);
		}
		WeeklyEventManager.Instance.MeUpdated -= WeeklyEventManager_MeUpdated;
		WeeklyEventManager.Instance.TopUpdated -= WeeklyEventManager_TopUpdated;
		WeeklyEventManager.Instance.StartEventBattleAuthorized -= WeeklyEventManager_StartEventBattleAuthorized;
		WeeklyEventManager.Instance.StartEventBattleAuthorizeFail -= WeeklyEventManager_StartEventBattleAuthorizeFail;
		WeeklyEventManager.Instance.EventData.TimerUpdated -= EventData_TimerUpdated;
		WeeklyEventManager.Instance.EventData.EventStateChanged -= UpdateMenuView;
		Leaderboards.LeaderboardService.Instance.AuthenticationChanged -= GameCenter_AuthenticationChanged;
		WeeklyEventManager.Instance.StartWaitingIndicator -= WeeklyEventManager_StartWaitingIndicator;
		WeeklyEventManager.Instance.StopWaitingIndicator -= WeeklyEventManager_StopWaitingIndicator;
	}

	/// <summary>
	/// Runs when sign-in status changes. The start area needs both sign-in and an Active event, the
	/// same rule UpdateMenuView uses for the Active case.
	/// </summary>
	private void GameCenter_AuthenticationChanged()
	{
		startButtonPlace.gameObject.SetActive(gameCenter.IsAuthenticated && WeeklyEventManager.Instance.EventData.EventState == WeeklyEventData.EventStates.Active);
	}

	private void WeeklyEventManager_StopWaitingIndicator()
	{
		waitingIndicator.gameObject.SetActive(false);
	}

	private void WeeklyEventManager_StartWaitingIndicator()
	{
		waitingIndicator.gameObject.SetActive(true);
	}

	/// <summary>
	/// Обработать нажатие на кнопку старта.
	/// </summary>
	private void OnBadgesStartButtonClicked()
	{
		// With too few coins, no request is sent; the currencies menu opens on the coins tab
		// instead.
		if (WeeklyEventManager.Instance.EventData.StartCost > MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins))
		{
			MenuManager.Instance.Present<CurrenciesMenu>(delegate(CurrenciesMenu m)
			{
				m.Init(InGameCurrencies.Coins);
			});
		}
		else
		{
			// The indicator stays visible until the fail callback hides it, or through the fade
			// once authorization arrives.
			waitingIndicator.gameObject.SetActive(true);
			WeeklyEventManager.Instance.RequestStartEventBattle();
		}
	}

	/// <summary>
	/// Skips the coin check; whether the try is really free comes back in the authorized callback's
	/// flag.
	/// </summary>
	private void OnFreeStartButtonClicked()
	{
		waitingIndicator.gameObject.SetActive(true);
		WeeklyEventManager.Instance.RequestStartEventBattle();
	}

	/// <summary>
	/// Происходит, когда начало битвы разрешено.
	/// </summary>
	/// <param name="free">Если установлено в значение <c>true</c> бесплатная попытка.</param>
	private void WeeklyEventManager_StartEventBattleAuthorized(bool free)
	{
		// Coins are taken only after authorization, never at click time, so a refused start costs
		// nothing.
		waitingIndicator.gameObject.SetActive(true);
		if (!free)
		{
			MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, WeeklyEventManager.Instance.EventData.StartCost);
		}
		StartBattle();
	}

	private void WeeklyEventManager_StartEventBattleAuthorizeFail()
	{
		waitingIndicator.gameObject.SetActive(false);
	}

	/// <summary>
	/// Старт выбранного боя
	/// </summary>
	private void StartBattle()
	{
		// Reparenting with worldPositionStays true and moving to the last sibling draws the fade
		// above this menu and its siblings.
		fadeFg.transform.SetParent(base.transform.parent, true);
		fadeFg.transform.SetAsLastSibling();
		fadeFg.gameObject.SetActive(true);
		// The battle begins loading only after the half-second fade to full opacity finishes.
		fadeFg.DOFade(1f, 0.5f).SetEase(Ease.OutQuad).OnComplete(delegate
		{
			MissionInfo mission = MissionsStorage.Instance.Missions[190];
			MapController.Instance.LoadBattle(mission);
		});
	}

	private void EventData_TimerUpdated(System.TimeSpan currentTime)
	{
		// Produces "prefix: duration", for example the localized time-left label followed by the
		// formatted remaining time.
		timerText.text = string.Format("{0}: {1}", ActivePrefix, TimeUtils.GetDurationText(currentTime, 2));
	}

	/// <summary>
	/// Показать авторизацию GameCenter.
	/// </summary>
	private IEnumerator CoShowGameCenterLogin()
	{
		// Signed-in players get data at once; otherwise the login UI appears after 3 seconds and
		// requests the data when its callback runs.
		if (gameCenter.IsAuthenticated)
		{
			WeeklyEventManager.Instance.RequestLeaderBoardInfo();
		}
		else
		{
			yield return new WaitForSeconds(3f);
			gameCenter.AuthenticateWithUI(WeeklyEventManager.Instance.RequestLeaderBoardInfo);
		}
	}

	private IEnumerator CoShowRewardMenu()
	{
		// Called on every view update, so each state change can queue one delayed reward menu when
		// the manager flags it.
		if (!WeeklyEventManager.Instance.NeedShowRewardMenu)
		{
			yield break;
		}
		yield return new WaitForSeconds(1f);
		MenuManager.Instance.Present<WeeklyEventRewardMenu>();
	}

	/// <summary>
	/// Обновить вид.
	/// </summary>
	/// <param name="state">Состояние события.</param>
	private void UpdateMenuView(WeeklyEventData.EventStates state)
	{
		// Screen height in HUD units with integer division, e.g. 1080 / 2 = 540.
		int num = Screen.height / ScreenUtils.GetZoomForHUD();
		toggleInfo.isOn = false;
		UpdateLeaderBoardCacheReferenses();
		switch (WeeklyEventManager.Instance.EventData.EventState)
		{
		case WeeklyEventData.EventStates.Active:
			timerText.gameObject.SetActive(true);
			barFiller.gameObject.SetActive(true);
			globalKillsCounter.gameObject.SetActive(true);
			zombiesBar.gameObject.SetActive(true);
			// 116, 56 and 19 match HeadHeight, ButtonsPanelHeight and ZombiesBarHeight; with 540
			// this gives 349.
			infoPanelContent.SetSizeDeltaY(num - 116 - 56 - 19);
			startButtonPlace.gameObject.SetActive(gameCenter.IsAuthenticated);
			break;
		case WeeklyEventData.EventStates.Inactive:
			timerText.gameObject.SetActive(false);
			barFiller.gameObject.SetActive(true);
			globalKillsCounter.gameObject.SetActive(true);
			zombiesBar.gameObject.SetActive(true);
			infoPanelContent.SetSizeDeltaY(num - 116 - 56 - 19);
			startButtonPlace.gameObject.SetActive(false);
			break;
		case WeeklyEventData.EventStates.Preparation:
			timerText.gameObject.SetActive(true);
			barFiller.gameObject.SetActive(false);
			globalKillsCounter.gameObject.SetActive(false);
			zombiesBar.gameObject.SetActive(false);
			// The zombies bar is hidden in Preparation, so its 19 units stay in the info panel:
			// 540 gives 365.
			infoPanelContent.SetSizeDeltaY(num - 116 - 56);
			startButtonPlace.gameObject.SetActive(false);
			break;
		}
		StartCoroutine(CoShowRewardMenu());
	}

	private void WeeklyEventManager_MeUpdated()
	{
		UpdateLeaderBoardCacheReferenses();
	}

	private void WeeklyEventManager_TopUpdated()
	{
		UpdateLeaderBoardCacheReferenses();
	}

	private void UpdateLeaderBoardCacheReferenses()
	{
		// num is true when the player has at least one attempt or the top list has entries; it
		// chooses between the leaderboard panels and the info panel.
		bool num = (WeeklyEventManager.Instance.Me != null && WeeklyEventManager.Instance.Me.Attempt > 0) || (WeeklyEventManager.Instance.Top != null && WeeklyEventManager.Instance.Top.Length > 0);
		// flag is true while free tries remain: when Me is null, or Attempt is below FreeAttempts;
		// it chooses the free or paid start button.
		bool flag = WeeklyEventManager.Instance.Me == null || (WeeklyEventManager.Instance.Me != null && WeeklyEventManager.Instance.Me.Attempt < WeeklyEventManager.Instance.EventData.FreeAttempts);
		panels.gameObject.SetActive(num);
		if (num)
		{
			panels.Init();
		}
		toggleInfo.gameObject.SetActive(num);
		infoPanel.gameObject.SetActive(!num);
		scroller.enabled = num;
		// Each refresh resets the scroll to the default offset, ScrollContentDefaultPosition.
		scrollContent.anchoredPosition = new Vector2(0f, -60f);
		badgesStartButton.gameObject.SetActive(!flag);
		freeStartButton.gameObject.SetActive(flag);
		moneyBarPlace.SetActive(!flag);
		// With FreeAttempts 3 and Attempt 1 this reads "label: 2/3"; a null Me counts as 0
		// attempts.
		freeTriesText.text = string.Format("{0}: {1}/{2}", freeTriesLocalText, WeeklyEventManager.Instance.EventData.FreeAttempts - ((WeeklyEventManager.Instance.Me != null) ? WeeklyEventManager.Instance.Me.Attempt : 0), WeeklyEventManager.Instance.EventData.FreeAttempts);
		// Float division; for example, 2500 kills of 10000 gives 0.25 and a bar 100 wide.
		float num2 = (float)WeeklyEventManager.Instance.GlobalKills / (float)WeeklyEventManager.Instance.EventData.KillsToComplete;
		Vector2 vector = new Vector2(400f * num2, 0f);
		// Clamps the width to 0..400, so kill counts beyond the target show a full bar.
		if (vector.x < 0f)
		{
			vector.x = 0f;
		}
		if (vector.x > 400f)
		{
			vector.x = 400f;
		}
		barFiller.rectTransform.sizeDelta = vector;
		globalKillsCounter.text = WeeklyEventManager.Instance.GlobalKills.ToString();
		// The bubbles replay from near the start only when the bar has visible width and the
		// animator is active in the hierarchy.
		if (vector.x > 1f && globalKillsBubblesAnimator.gameObject.activeInHierarchy)
		{
			globalKillsBubblesAnimator.Play("bubbles_event", 0, 0.001f);
		}
	}
}
