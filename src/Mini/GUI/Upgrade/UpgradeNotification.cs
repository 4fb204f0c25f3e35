/*
 * Keeps the menu badge icons in step with game state by recomputing whether each one is active
 * from manager flags whenever any of many manager events fires. OnEnable subscribes the handlers
 * and forces one refresh, and OnDisable removes the same subscriptions, so the two lists must stay
 * matched. Most events run OnNotificationChanged, which reads every flag and also refreshes the
 * team icons. Item changes refresh only the team icons.
 */
using UnityEngine;

public class UpgradeNotification : MonoBehaviour
{
	[SerializeField] private RectTransform teamNotificationIcon;
	[SerializeField] private RectTransform assistantPackNotification;
	[SerializeField] private RectTransform availableUnitUpgradeNotification;
	[SerializeField] private RectTransform carPartsNotification;
	[SerializeField] private RectTransform busUpgradeIcon;
	[SerializeField] private RectTransform zombiepediaNotification;
	[SerializeField] private RectTransform ktplayNotification;
	[SerializeField] private RectTransform weeklyEventNotification;
	[SerializeField] private RectTransform googlePlayNotification;

	void OnEnable()
	{
		BusManager.Instance.RequireRedMarkRefresh += OnNotificationChanged;
		Shop.Instance.NotificationUpdated += OnNotificationChanged;
		UnitsManager.Instance.UnitLockingChanged += OnUnitLockingChanged;
		foreach (var currency in MoneyManager.AllCurrencies)
		{
			// Each currency has its own event, so the loop subscribes once per entry in
			// AllCurrencies.
			MoneyManager.Instance.CurrencyVisualChanged[currency] += OnCoinsChanged;
		}
		SetManager.Instance.SetChanged += OnNotificationChanged;
		RankStorage.Instance.LevelGained += OnNotificationChanged;
		BusManager.Instance.BusUpgraded += OnNotificationChanged;
		ZombiepediaManager.Instance.NotVisitedUnitsChanged += OnNotificationChanged;
		ItemStorage.Instance.ItemChanged += OnItemAddedOrRemoved;
		UnitsManager.Instance.NeedCheckUnitsCost += OnNotificationChanged;
		KTPlayManager.Instance.ActivityNotificationChanged += OnNotificationChanged;
		CarPartsManager.Instance.PartsChanged += OnNotificationChanged;
		PaintManager.Instance.PaintsChanged += OnNotificationChanged;
		PVPScheduler.Instance.LeagueEnded += OnNotificationChanged;

		// The leaderboard event only affects the Google Play badge, which can only show on
		// Android. OnDisable repeats this same check so the subscription and unsubscription stay
		// paired.
		if (Utils.Platform.IsAndroid)
		{
			Leaderboards.LeaderboardService.Instance.AuthenticationChanged += OnNotificationChanged;
		}

		// The icons are set to the current state straight away, instead of staying stale until the
		// next event fires.
		OnNotificationChanged();
	}

	private void OnDisable()
	{
		BusManager.Instance.RequireRedMarkRefresh -= OnNotificationChanged;
		Shop.Instance.NotificationUpdated -= OnNotificationChanged;
		UnitsManager.Instance.UnitLockingChanged -= OnUnitLockingChanged;
		foreach (var currency in MoneyManager.AllCurrencies)
		{
			MoneyManager.Instance.CurrencyVisualChanged[currency] -= OnCoinsChanged;
		}
		SetManager.Instance.SetChanged -= OnNotificationChanged;
		RankStorage.Instance.LevelGained -= OnNotificationChanged;
		BusManager.Instance.BusUpgraded -= OnNotificationChanged;
		ZombiepediaManager.Instance.NotVisitedUnitsChanged -= OnNotificationChanged;
		ItemStorage.Instance.ItemChanged -= OnItemAddedOrRemoved;
		UnitsManager.Instance.NeedCheckUnitsCost -= OnNotificationChanged;
		KTPlayManager.Instance.ActivityNotificationChanged -= OnNotificationChanged;
		CarPartsManager.Instance.PartsChanged -= OnNotificationChanged;
		PaintManager.Instance.PaintsChanged -= OnNotificationChanged;
		PVPScheduler.Instance.LeagueEnded -= OnNotificationChanged;

		if (Utils.Platform.IsAndroid)
		{
			Leaderboards.LeaderboardService.Instance.AuthenticationChanged -= OnNotificationChanged;
		}
	}

	void OnWeeklyEventNotificationUpgraded()
	{
		OnNotificationChanged();
	}

	void OnUnitLockingChanged()
	{
		OnNotificationChanged();
	}

	/// <summary>
	/// Both arguments are ignored, and any currency change triggers a full recompute.
	/// </summary>
	void OnCoinsChanged(int current, int delta)
	{
		OnNotificationChanged();
	}

	void OnNotificationChanged()
	{
		bool newNotification = Shop.Instance.NeedNotification;
		bool setNotification = SetManager.Instance.IsRequireNotification();
		bool isRedMarkActive = BusManager.Instance.IsRedMarkActive;
		bool isUpgradeAvailable = BusManager.Instance.UpgradeAvailable;
		bool isNotVisitedUnits = ZombiepediaManager.Instance.HaveNotVisitedUnits;
		// On other platforms this is false without querying the leaderboard service, so the badge
		// stays hidden there.
		bool isGoogleNotAuthorized = Utils.Platform.IsAndroid && Leaderboards.LeaderboardService.Instance.IsAuthenticated == false;
		bool notifyWeeklyEvent = PVPScheduler.Instance.NeedShowNotification;
		
		UpdateTeamNotifications();
		assistantPackNotification.gameObject.SetActive(newNotification);
		// The set button's badge belongs to the menu manager rather than to this component, so it
		// is fetched on every refresh.
		RectTransform setButtonNotification = MenuManager.Instance.SetChangeButton.Notification;
		setButtonNotification.gameObject.SetActive(setNotification);
		carPartsNotification.gameObject.SetActive(isRedMarkActive);
		// The car-parts mark and the bus upgrade icon never show together. For example, if the red
		// mark and the upgrade are both true, only the car-parts mark is shown.
		busUpgradeIcon.gameObject.SetActive(isRedMarkActive == false && isUpgradeAvailable);
		zombiepediaNotification.gameObject.SetActive(isNotVisitedUnits);
		ktplayNotification.gameObject.SetActive(KTPlayManager.Instance.NeedActivityNotification);
		googlePlayNotification.gameObject.SetActive(isGoogleNotAuthorized);
		weeklyEventNotification.gameObject.SetActive(notifyWeeklyEvent);
	}

	void OnItemAddedOrRemoved()
	{
		UpdateTeamNotifications();
	}

	/// <summary>
	/// This is public, so other code can refresh the team badges without the full recompute.
	/// </summary>
	public void UpdateTeamNotifications()
	{
		bool isForAvailableUnitCoins = UnitsManager.Instance.CanBuyAnyUnitForInGameCurrency;
		bool isForAvailableUnitUpgrade = UnitsManager.Instance.CanUpgradeAnyHumanUnit;
		availableUnitUpgradeNotification.gameObject.SetActive(isForAvailableUnitUpgrade);
		// The upgrade badge takes precedence. If a unit can be bought and another upgraded, only
		// availableUnitUpgradeNotification shows, and the team icon appears only when buying is
		// possible but no upgrade is.
		teamNotificationIcon.gameObject.SetActive(isForAvailableUnitCoins && isForAvailableUnitUpgrade == false);
	}
}
