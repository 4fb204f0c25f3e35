/*
 * Runs the team screen, coordinating three button panels (defenders, collection, not found) and a
 * use panel that swaps a chosen unit into the battle team. Show rebuilds all panels and subscribes
 * to item, unit-locking, currency and cost events; Hide and OnDisable remove those subscriptions.
 * Hide calls SyncManager.Synchronize only if a swap happened. Clicking a unit claims it where
 * allowed and opens a CardMenu, and closing that card refreshes the panels. SaveState records an
 * open card so it can be reopened when the menu is restored.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static CreatureTemplate;
using static UnitsManager;

public class TeamMenu : WindowMenu
{
	[SerializeField]
	private TextV2 caption;
	[SerializeField]
	private TextV2 itemsCountText;
	[SerializeField]
	private Transform mainContent;
	[SerializeField]
	private ScrollRect scrollView;
	[SerializeField]
	private PointerEvents scrollViewPointerEvents;
	[SerializeField]
	private DragEvents scrollViewDragEvents;
	[SerializeField]
	private TeamMenuPanelDefenders teamMenuPanelDefenders;
	[SerializeField]
	private TeamMenuPanelCollection teamMenuPanelCollection;
	[SerializeField]
	private TeamMenuPanelNotFound teamMenuPanelNotFound;
	[SerializeField]
	private TeamMenuPanelUnitToUse teamMenuPanelUnitToUse;
	[SerializeField]
	private Toggle infoItemListToggle;

	/// <summary>
	/// Set by a finished swap and cleared on every Show, so Hide synchronizes only when a swap
	/// happened during this showing.
	/// </summary>
	private bool needSyncOnHide;
	/// <summary>
	/// True while a CardMenu opened from here is showing; SaveState reads it to decide whether to
	/// reopen the card.
	/// </summary>
	private bool isShowingUnitMenu;
	
	protected override void Awake()
	{
		base.Awake();

		caption.text = LocalizationManager.Instance.Get("gui.menu.team.caption");

		FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);

		teamMenuPanelDefenders.UnitButtonClicked += OnDefenderUnitButtonClicked;
		teamMenuPanelCollection.UnitButtonClicked += OnCollectionUnitButtonClicked;
		teamMenuPanelNotFound.UnitButtonClicked += OnNotFoundUnitButtonClicked;
		teamMenuPanelUnitToUse.UnitIconDropped += OnUnitToUseIconDropped;

		scrollViewPointerEvents.PointerUp.AddListener(OnScrollViewPointerUp);
		scrollViewDragEvents.BeginDrag.AddListener(OnScrollViewBeginDrag);
		infoItemListToggle.onValueChanged.AddListener(ShowItemsListMenu);
	}

	private void ResetItemListInfo()
	{
		// Shows the item counts summed over all inventory entries, not the number of distinct
		// entries.
		itemsCountText.text = ItemStorage.Instance.AvailableInventory.Sum(x => x.Count).ToString();
	}

	private void OnUnitLockingChanged()
	{
		RecreateButtons();
	}

	/// <summary>
	/// Only the collection and not-found panels are rebuilt here; the defenders panel is left as it
	/// is.
	/// </summary>
	private void OnNewUnitCanBeBoughtForCoins()
	{
		teamMenuPanelCollection.RecreateButtons();
		teamMenuPanelNotFound.RecreateButtons();
	}

	private void ShowItemsListMenu(bool needToShow)
	{
		if (!needToShow)
			return;

		MenuManager.Instance.Present<PutItemMenu>(delegate (PutItemMenu m)
		{
			var corners = new Vector3[4];
			((RectTransform)infoItemListToggle.transform).GetWorldCorners(corners);
			// Corners 0 and 3 are the toggle's bottom-left and bottom-right, so the arrow points
			// at the middle of its bottom edge, raised 3 units in the popup's local space.
			var arrowPosition = m.transform.InverseTransformPoint((corners[0] + corners[3]) / 2.0f) + new Vector3(0.0f, 3.0f, 0.0f);
			var options = new PutItemMenuOptions();
			options.SetItems(ItemStorage.Instance.AvailableInventory, m.ItemsHolder);
			options.ArrowPosition = arrowPosition;
			options.Corner = Corners.CornerType.Top;
			m.Init(options);
			m.MenuClosed += OnListItemMenuClosed;
		});
	}

	private void OnListItemMenuClosed(CommonMenu menu, CloseOptions options)
	{
		((PutItemMenu)menu).MenuClosed -= OnListItemMenuClosed;
		// Turning the toggle off lets it open the list again next time; ShowItemsListMenu ignores
		// the resulting false value.
		infoItemListToggle.isOn = false;
	}
	
	public void Init()
	{
		
	}

	private void OnDisable()
	{
		// Removing a handler that is not attached does nothing, so this can run after Hide has
		// already unsubscribed.
		Unsubscribe();
	}

	private void Unsubscribe()
	{
		ItemStorage.Instance.ItemChanged -= ResetItemListInfo;

		UnitsManager.Instance.UnitLockingChanged -= OnUnitLockingChanged;
		foreach (var currency in MoneyManager.AllCurrencies)
			UnitsManager.Instance.NewUnitCanBeBoughtForCurrency[currency] -= OnNewUnitCanBeBoughtForCoins;
		UnitsManager.Instance.NeedCheckUnitsCost -= RefreshButtons;
	}

	public override void Show()
	{
		base.Show();
		// Buttons are rebuilt before the subscriptions are made. The use panel is hidden and the
		// sync flag cleared last, so each showing starts in browse mode.
		RecreateButtons();
		ResetItemListInfo();
		ItemStorage.Instance.ItemChanged += ResetItemListInfo;
		UnitsManager.Instance.UnitLockingChanged += OnUnitLockingChanged;
		foreach (var currency in MoneyManager.AllCurrencies)
			UnitsManager.Instance.NewUnitCanBeBoughtForCurrency[currency] += OnNewUnitCanBeBoughtForCoins;
		UnitsManager.Instance.NeedCheckUnitsCost += RefreshButtons;

		MenuManager.Instance.MoveBarToFront(MenuManager.Bar.CoinsBar);

		HideUnitToUsePanel();
		needSyncOnHide = false;
	}

	public override void Hide()
	{
		base.Hide();

		MenuManager.Instance.MoveBarToBack(MenuManager.Bar.CoinsBar);

		// Leaving the menu drops any pending use-panel selection before the team notifications are
		// updated.
		CancelActions();
		
		var mapController = MapController.Instance;
		mapController.MenuManager.BottomButtonsPanel.UpgradeNotification.UpdateTeamNotifications();

		Unsubscribe();

		if (needSyncOnHide)
			SyncManager.Instance.Synchronize();
	}
	
	private void OnDefenderUnitButtonClicked(UnitButton button)
	{
		// An active use panel means the player is choosing which defender to replace. Otherwise
		// the click claims that defender and opens its card.
		var isReplacesUnit = teamMenuPanelUnitToUse.gameObject.activeSelf;
		if (isReplacesUnit)
		{
			StartCoroutine(CoAnimateUseUnit(button));
		}
		else
		{
			UnitsManager.Instance.ClaimUnit(button.UnitId);
			RefreshButtons();

			ShowUnitMenu(button.UnitId);
		}
	}

	private void OnCollectionUnitButtonClicked(UnitButton button)
	{
		// Locked collection units are not claimed, but their card still opens.
		if (!UnitsManager.Instance.GetUnitUnlockInfo(button.UnitId).IsLocked)
		{
			UnitsManager.Instance.ClaimUnit(button.UnitId);
			RefreshButtons();
		}
		
		ShowUnitMenu(button.UnitId);
	}

	private void OnNotFoundUnitButtonClicked(UnitButton button)
	{
		// Obtainable units open their card. Units whose unlock info reports the NeedPlayerRank
		// flag as locked get a message with the required rank. Any other state reaches the
		// exception below.
		if (UnitsManager.Instance.CanGetLockedUnit(button.UnitId))
		{
			ShowUnitMenu(button.UnitId);
			return;
		}
		
		var unlockInfo = UnitsManager.Instance.GetUnitUnlockInfo(button.UnitId);
		if (unlockInfo.IsAllCheckingFlagsLocked(UnitLockedFlags.NeedPlayerRank))
		{
			var neededRank = UnitsManager.Instance.GetCreature(button.UnitId).PlayerRank;
			string message = string.Format(LocalizationManager.Instance.Get("gui.menu.team.notfound.needRank"), neededRank);
			WarningMessageManager.Instance.ShowMessage(message);
			return;
		}

		throw new NotImplementedException("Not implemented state for: " + button.UnitId + "; " + unlockInfo);
	}

	/// <summary>
	/// Dropping the icon on a unit button goes through the same path as clicking a defender;
	/// dropping it anywhere else animates the icon back.
	/// </summary>
	private void OnUnitToUseIconDropped(RaycastResult raycastResult)
	{
		UnitButton unitButton = null;
		if (raycastResult.gameObject != null)
			unitButton = raycastResult.gameObject.GetComponent<UnitButton>();

		if (unitButton != null)
			OnDefenderUnitButtonClicked(unitButton);
		else
			StartCoroutine(teamMenuPanelUnitToUse.CoAnimateIconToInitialPosition());
	}
	
	public void RecreateButtons()
	{
		teamMenuPanelDefenders.RecreateButtons();
		teamMenuPanelCollection.RecreateButtons();
		teamMenuPanelNotFound.RecreateButtons();
	}

	public void RefreshButtons()
	{
		teamMenuPanelDefenders.RefreshButtons();
		teamMenuPanelCollection.RefreshButtons();
		teamMenuPanelNotFound.RefreshButtons();
	}

	public void ShowUnitMenu(CreatureType unitId)
	{
		isShowingUnitMenu = true;

		MenuManager.Instance.Show<CardMenu>(delegate (CardMenu m)
		{
			m.MenuClosed += OnCardMenuClosed;
			m.SetUnit(unitId);
		});
	}

	private void OnCardMenuClosed(CommonMenu menu, CloseOptions options)
	{
		isShowingUnitMenu = false;
		menu.MenuClosed -= OnCardMenuClosed;

		// The card is hidden explicitly. The buttons and item count are then refreshed, and a sync
		// runs when the card asks for one.
		MenuManager.Instance.Hide<CardMenu>();
		RefreshButtons();

		ResetItemListInfo();

		var cardMenu = (CardMenu)menu;
		if (cardMenu.NeedSyncOnHide)
			SyncManager.Instance.Synchronize();
	}

	private void OnScrollViewPointerUp(PointerEventData eventData)
	{
		// Releasing the pointer on the scroll view or starting a drag there leaves the replace
		// mode.
		CancelActions();
	}

	private void OnScrollViewBeginDrag(PointerEventData eventData)
	{
		CancelActions();
	}

	private void CancelActions()
	{
		HideUnitToUsePanel();
	}

	/// <summary>
	/// Enters replace mode: the coins bar moves back, defenders glow, and the collection and
	/// not-found panels hide. HideUnitToUsePanel reverses each of these steps.
	/// </summary>
	public void ShowUnitToUsePanel(CreatureType unitId)
	{
		MenuManager.Instance.MoveBarToBack(MenuManager.Bar.CoinsBar);

		teamMenuPanelDefenders.SetUnitButtonsGlowEnabled(true);

		teamMenuPanelCollection.gameObject.SetActive(false);
		teamMenuPanelNotFound.IsHidden = true;

		teamMenuPanelUnitToUse.gameObject.SetActive(true);
		teamMenuPanelUnitToUse.Init(unitId);
	}

	private void HideUnitToUsePanel()
	{
		// Returns early when replace mode is not active, so the coins bar and panels are not
		// touched.
		if (!teamMenuPanelUnitToUse.gameObject.activeSelf)
			return;

		MenuManager.Instance.MoveBarToFront(MenuManager.Bar.CoinsBar);

		teamMenuPanelDefenders.SetUnitButtonsGlowEnabled(false);

		teamMenuPanelCollection.gameObject.SetActive(true);
		teamMenuPanelNotFound.IsHidden = false;

		teamMenuPanelUnitToUse.gameObject.SetActive(false);
	}

	/// <summary>
	/// The menu stays locked while the icon flies. Its target is the button transform applied to a
	/// local offset of half the rect size.
	/// </summary>
	private IEnumerator CoAnimateUseUnit(UnitButton unitButtonToRemove)
	{
		Lock();

		needSyncOnHide = true;

		var unitToUse = teamMenuPanelUnitToUse.UnitId;
		var unitToRemove = unitButtonToRemove.UnitId;
		var halfButtonSize = ((RectTransform) unitButtonToRemove.transform).rect.size / 2f;
		var worldPos = unitButtonToRemove.transform.TransformPoint(halfButtonSize);
		yield return StartCoroutine(teamMenuPanelUnitToUse.CoAnimateIconToPosition(worldPos));

		// Team data changes only after the animation ends; the not-found panel is not rebuilt
		// here.
		UnitsManager.Instance.ReplaceUnitSelectedForBattle(unitToUse, unitToRemove);
		HideUnitToUsePanel();

		teamMenuPanelDefenders.RecreateButtons();
		teamMenuPanelCollection.RecreateButtons();

		Unlock();
	}

	private void TryRestoreUnitCard(TeamMenu menu, CreatureType unitId)
	{
		var lockInfo = UnitsManager.Instance.GetUnitUnlockInfo(unitId);
		var unitLocked = lockInfo.IsLocked;

		// Skips reopening when the unit is locked and cannot be obtained; otherwise the card opens
		// on the restored menu.
		if (unitLocked && !UnitsManager.Instance.CanGetLockedUnit(unitId))
			return;

		menu.ShowUnitMenu(unitId);
	}
	
	public override void SaveState(out Action<CommonMenu> initializer, out Action<CommonMenu> actionAfterPresent, out bool stopSavingState)
	{
		// Both branches restore through Init and stop further state saving. Only an open card adds
		// a step after presenting, which reopens it for the unit id captured now.
		if (isShowingUnitMenu)
		{
			var cardMenu = MenuManager.Instance.GetMenu<CardMenu>();
			var unitId = cardMenu.UnitId;
			initializer = menu => ((TeamMenu)menu).Init();
			actionAfterPresent = menu => TryRestoreUnitCard((TeamMenu)menu, unitId);
			stopSavingState = true;
		}
		else
		{
			initializer = menu => ((TeamMenu)menu).Init();
			actionAfterPresent = null;
			stopSavingState = true;
		}
	}
}
