/*
 * Shows the player's inbox of fuel requests as a scrolling list of panels. The player can accept
 * gifted fuel one at a time or all at once, or answer a friend's ask by sending fuel. Show
 * subscribes to inbox, loading-state and stamina events and then starts an inbox load; Hide and
 * OnDisable unsubscribe. Every inbox change destroys all panels and rebuilds them from
 * FacebookManager.FbRequests.Inbox. The menu's own removals go through RemoveInboxRequest instead,
 * which mutes that rebuild and deletes one panel directly. Gift buttons are grayed while stamina
 * is full.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class InboxMenu : WindowMenu
{
	[SerializeField] private TextV2 caption;
	[SerializeField] private Button buttonAcceptAll;
	[SerializeField] private VerticalLayoutGroup scrollContent;
	[SerializeField] private InboxMenuPanelFuel panelPrefabFuel;
	[SerializeField] private RectTransform activityIndicator;

	/// <summary>
	/// Panels currently in the list, in inbox enumeration order; CreatePanels, DestroyPanels and
	/// RemoveInboxRequest keep it in step with the children of scrollContent.
	/// </summary>
	private List<InboxMenuPanel> panels = new List<InboxMenuPanel>();
	/// <summary>
	/// True only while RemoveInboxRequest calls into FbRequests, so an InboxChanged raised by that
	/// call neither rebuilds the panels nor closes the menu.
	/// </summary>
	private bool ignoreInboxChangedEvent;


	protected override void Awake()
	{
		base.Awake();
		FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);

		caption.text = LocalizationManager.Instance.Get("menu.Inbox.Title");

		buttonAcceptAll.onClick.AddListener(OnButtonAcceptAllClicked);
		buttonAcceptAll.GetComponentInChildren<TextV2>().text = LocalizationManager.Instance.Get("menu.Inbox.AcceptAll");
	}


	public override void Show()
	{
		base.Show();
		Subscribe();
		// The load starts after Subscribe so that its loading and inbox events reach the handlers
		// just attached.
		FacebookManager.FbRequests.LoadInbox(false);
	}

	public override void Hide()
	{
		Unsubscribe();
		base.Hide();
	}

	private void OnDisable()
	{
		// Also unsubscribes when the object is disabled without Hide; removing a handler that is
		// not attached leaves the event unchanged.
		Unsubscribe();
	}

	private void Subscribe()
	{
		FacebookManager.FbRequests.InboxChanged += OnInboxChanged;
		// Each handler is called once right away with the current state; allowClosing is false
		// here so an empty inbox on opening does not close the menu at once.
		OnInboxChangedInternal(FacebookManager.FbRequests.Inbox.Any(), false);

		FacebookManager.FbRequests.InboxLoadingStateChanged += OnInboxLoadingStateChanged;
		OnInboxLoadingStateChanged(FacebookManager.FbRequests.IsLoadingInbox);

		StaminaManager.Instance.StaminaChanged += OnStaminaChanged;
		// Passing the current stamina as both old and new value only forces UpdateButtons to run
		// once.
		OnStaminaChanged(StaminaManager.Instance.Stamina, StaminaManager.Instance.Stamina);
	}

	private void Unsubscribe()
	{
		FacebookManager.FbRequests.InboxChanged -= OnInboxChanged;
		FacebookManager.FbRequests.InboxLoadingStateChanged -= OnInboxLoadingStateChanged;
		StaminaManager.Instance.StaminaChanged -= OnStaminaChanged;
	}

	private void OnInboxChanged(bool hasInboxItems, bool hasNewItems)
	{
		// Updates that arrive while open may close the menu once the inbox is empty; hasNewItems
		// is not used.
		OnInboxChangedInternal(hasInboxItems, true);
	}

	private void OnInboxChangedInternal(bool hasInboxItems, bool allowClosing)
	{
		if (ignoreInboxChangedEvent)
		{
			return;
		}

		CreatePanels();
		if (!hasInboxItems && allowClosing)
		{
			RaiseMenuClosed();
		}
	}

	private void OnInboxLoadingStateChanged(bool isLoading)
	{
		activityIndicator.gameObject.SetActive(isLoading);
	}

	private void OnStaminaChanged(int oldValue, int value)
	{
		UpdateButtons();
	}

	private void UpdateButtons()
	{
		UpdateAcceptAllButton();
		UpdatePanelButtons();
	}

	private void UpdateAcceptAllButton()
	{
		// Grayed when stamina is full or no panel holds received fuel; OnButtonAcceptAllClicked
		// repeats the full-stamina check and returns early when there is nothing to take.
		bool disabled =
			StaminaManager.Instance.IsFull
			|| !panels.Any(p => p.PanelType == InboxMenuPanel.PanelTypeEnum.Fuel
			                    && ((InboxMenuPanelFuel) p).RequestMode == FbRequests.RequestMode.SendFuel);

		Disabler.SetUIElementGrayscale(buttonAcceptAll.transform, disabled);
	}

	private void UpdatePanelButtons()
	{
		bool isStaminaFull = StaminaManager.Instance.IsFull;
		foreach (InboxMenuPanel panel in panels)
		{
			if (panel.PanelType == InboxMenuPanel.PanelTypeEnum.Fuel)
			{
				var f = (InboxMenuPanelFuel) panel;
				if (f.RequestMode == FbRequests.RequestMode.SendFuel)
				{
					// Only received-fuel buttons depend on stamina; ask panels keep their button
					// state.
					f.SetButtonActive(!isStaminaFull);
				}
			}
		}
	}

	private void OnButtonAcceptAllClicked()
	{
		if (StaminaManager.Instance.IsFull)
		{
			ShowFuelIsFullWarning();
			return;
		}

		int missingStamina = StaminaManager.Instance.MaxStamina - StaminaManager.Instance.Stamina;
		int staminaPerRequest = WebConfigParams.Instance.StaminaPerFacebookRequest;
		// Rounds up, so the last request may overfill: 25 missing with 10 per request gives 25 /
		// 10 = 2, plus 1 for the remainder 5, so 3 requests.
		int requestsToUse = missingStamina / staminaPerRequest;
		if (missingStamina % staminaPerRequest > 0)
		{
			requestsToUse++;
		}

		var panelsToRemove = new List<InboxMenuPanelFuel>();

		foreach (InboxMenuPanel panel in panels)
		{
			// Takes the first SendFuel panels in list order until requestsToUse is reached; fewer
			// are taken if the inbox holds fewer gifts.
			if (panelsToRemove.Count >= requestsToUse)
			{
				break;
			}

			if (panel.PanelType != InboxMenuPanel.PanelTypeEnum.Fuel)
			{
				continue;
			}

			var p = (InboxMenuPanelFuel) panel;
			if (p.RequestMode != FbRequests.RequestMode.SendFuel)
			{
				continue;
			}

			panelsToRemove.Add(p);
		}

		if (panelsToRemove.Count == 0)
		{
			return;
		}

		// The reward is whole requests times the per-request amount, e.g. 3 × 10 = 30 stamina even
		// when only 25 was missing.
		var reward = new QuestReward {Stamina = panelsToRemove.Count * staminaPerRequest};
		reward.Give();
		Analytics.Instance.LogRewardReceived("FBAcceptFuelAll", reward);

		var corners = new Vector3[4];
		((RectTransform) buttonAcceptAll.transform).GetWorldCorners(corners);
		// GetWorldCorners yields bottom-left, top-left, top-right, bottom-right, so averaging
		// corners 0 and 2 gives the button's center, where the flying reward starts.
		Vector3 worldPos = (corners[0] + corners[2])/2f;

		Game.Instance.FlyingRewardAnimator.AnimateReward(reward, (type, positions) =>
		{
			positions.StartPosition = new FlyingMoney.AnimPosition(worldPos, null);
		});

		// Removal happens after the selection loop has finished, because RemoveInboxRequest
		// changes the panels list.
		foreach (InboxMenuPanelFuel panel in panelsToRemove)
		{
			RemoveInboxRequest(panel);
		}
		CloseIfEmpty();
	}

	private void CloseIfEmpty()
	{
		if (panels.Count == 0)
		{
			RaiseMenuClosed();
		}
	}

	private void DestroyPanels()
	{
		int childCount = scrollContent.transform.childCount;
		// Destroy takes effect only at the end of the frame, so childCount stays valid during the
		// loop; every child of scrollContent goes, not only those in panels.
		for (int i = childCount - 1; i >= 0; i--)
		{
			Destroy(scrollContent.transform.GetChild(i).gameObject);
		}
		panels.Clear();
	}

	private void CreatePanels()
	{
		DestroyPanels();

		IEnumerable<FbRequests.InboxItem> items = FacebookManager.FbRequests.Inbox;

		foreach (FbRequests.InboxItem item in items)
		{
			// Every inbox item gets a fuel panel whatever its mode; the panel's Init picks texts
			// from the mode.
			InboxMenuPanelFuel panel = Instantiate(panelPrefabFuel, scrollContent.transform, false);
			panel.Init(item.Mode, item.FbFriend);
			panels.Add(panel);
			panel.ButtonClicked += OnPanelButtonClicked;
			panel.gameObject.SetActive(true);
		}

		// Gray states depend on the new set of panels, so they are refreshed after each rebuild.
		UpdateButtons();
	}

	private void OnPanelButtonClicked(InboxMenuPanelFuel panel)
	{
		switch (panel.RequestMode)
		{
			case FbRequests.RequestMode.SendFuel:
				if (StaminaManager.Instance.IsFull)
				{
					ShowFuelIsFullWarning();
				}
				else
				{
					AcceptFuel(panel);
				}
				break;

			case FbRequests.RequestMode.AskFuel:
				// Answering an ask sends a SendFuel request to that friend; the ask is removed
				// only when the callback reports success, so a failed send leaves the panel in
				// place.
				FacebookManager.FbRequests.SendRequest(
					FbRequests.RequestMode.SendFuel,
					new[] {panel.FbFriend},
					success =>
					{
						Debug.Log("InboxMenu, send request done");
						if (success)
						{
							SendFuel(panel);
						}
					});
				break;
		}
	}

	private void ShowFuelIsFullWarning()
	{
		WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get("menu.Inbox.FuelIsFull"));
	}

	private void AcceptFuel(InboxMenuPanelFuel panel)
	{
		// Only gift panels can be accepted; any other mode throws.
		if (panel.RequestMode != FbRequests.RequestMode.SendFuel)
		{
			throw new InvalidOperationException(panel.RequestMode.ToString());
		}

		var reward = new QuestReward {Stamina = WebConfigParams.Instance.StaminaPerFacebookRequest};
		reward.Give();
		Analytics.Instance.LogRewardReceived("FBAcceptFuelOne", reward);

		var corners = new Vector3[4];
		((RectTransform) panel.Button.transform).GetWorldCorners(corners);
		Vector3 worldPos = (corners[0] + corners[2])/2f;

		Game.Instance.FlyingRewardAnimator.AnimateReward(reward, (type, positions) =>
		{
			positions.StartPosition = new FlyingMoney.AnimPosition(worldPos, null);
		});

		// Removing the panel and then calling CloseIfEmpty closes the menu after the last panel is
		// gone.
		RemoveInboxRequest(panel);
		CloseIfEmpty();
	}

	private void SendFuel(InboxMenuPanelFuel panel)
	{
		if (panel.RequestMode != FbRequests.RequestMode.AskFuel)
		{
			throw new InvalidOperationException(panel.RequestMode.ToString());
		}

		RemoveInboxRequest(panel);
		CloseIfEmpty();
	}

	private void RemoveInboxRequest(InboxMenuPanelFuel panel)
	{
		// The flag is cleared right after the call, so only events raised during it are skipped;
		// the panel is then removed from the list and destroyed directly instead of by a full
		// rebuild.
		ignoreInboxChangedEvent = true;
		// Requests are identified by the friend's Id together with the request mode.
		FacebookManager.FbRequests.RemoveInboxRequest(panel.FbFriend.Id, panel.RequestMode);
		ignoreInboxChangedEvent = false;

		panels.Remove(panel);
		Destroy(panel.gameObject);
	}
}
