/*
 * A LinksMenu listing ways to get a currency the player lacks: a time box, a video, a pack, the
 * seller or a mission. Init records the attempted spend and builds the caption key from its
 * currency. It has to run before Show, which reads both. Awake wires the video and pack panel
 * buttons, which lead to a video quest or to the shop.
 */
using System;

public class CurrenciesMenu : LinksMenu
{
	/// <summary>
	/// LinksMenu spawns the panels in this order; each type may appear only once since the types
	/// are keys of SpawnedPanels.
	/// </summary>
	private static readonly LinksMenuPanel.LinksMenuPanelType[] CurrenciesPanels = new LinksMenuPanel.LinksMenuPanelType[]
	{
		LinksMenuPanel.LinksMenuPanelType.getCurrencyFromTimeBox,
		LinksMenuPanel.LinksMenuPanelType.watchCurrencyVideo,
		LinksMenuPanel.LinksMenuPanelType.currencyPack,
		LinksMenuPanel.LinksMenuPanelType.applyToTheSeller,
		LinksMenuPanel.LinksMenuPanelType.mission,
	};
	private string captionKey;

	public QuestReward AttemptedSpendAmount { get; private set; }

	protected override string Caption {get { return captionKey; }}
	protected override LinksMenuPanel.LinksMenuPanelType[] PanelsToSpawn { get { return CurrenciesPanels; } }


	protected override void Awake()
	{
		base.Awake();
		// Runs after base.Awake has filled SpawnedPanels, so both panel lookups find their
		// entries.
		LinksMenuPanel videoPanel = SpawnedPanels[LinksMenuPanel.LinksMenuPanelType.watchCurrencyVideo];
		LinksMenuContent.RectTransformChanger.RectParamsIndex = 1;
		videoPanel.ButtonClicked += OnVideoPanelButtonClicked;
		LinksMenuPanel currenciesPanel = SpawnedPanels[LinksMenuPanel.LinksMenuPanelType.currencyPack];
		currenciesPanel.ButtonClicked += OnButtonBuyCurrencyClicked;
	}


	public override void Show()
	{
		base.Show();

		// Only coins bring the coins bar to the front while shown; Hide sends it back for the same
		// currency.
		InGameCurrencies currency = AttemptedSpendAmount.CurrencyType;
		switch (currency)
		{
			case InGameCurrencies.Coins:
				MenuManager.Instance.MoveBarToFront(MenuManager.Bar.CoinsBar);
				break;

			default:
				break;
		}
	}

	public override void Hide()
	{
		base.Hide();

		InGameCurrencies currency = AttemptedSpendAmount.CurrencyType;
		switch (currency)
		{
			case InGameCurrencies.Coins:
				MenuManager.Instance.MoveBarToBack(MenuManager.Bar.CoinsBar);
				break;

			default:
				break;
		}
	}

	public void Init(InGameCurrencies currency)
	{
		var attemptedSpendAmount = new QuestReward();
		// The amount 1 only marks which currency is wanted.
		attemptedSpendAmount.Currencies[currency] = 1;
		Init(attemptedSpendAmount);
	}

	public void Init(QuestReward attemptedSpendAmount)
	{
		// The stored value comes from Clone of the argument; the caption key is built from its
		// currency, e.g. Coins gives gui.menu.Currencies.Coins.title.
		AttemptedSpendAmount = attemptedSpendAmount.Clone();
		captionKey = string.Format("gui.menu.Currencies.{0}.title", AttemptedSpendAmount.CurrencyType);
	}

	private void OnVideoPanelButtonClicked()
	{
		MenuManager.Instance.Present<QuestUnitMenu>(m =>
		{
			m.InitVideo(BaseQuestButton.QuestType.CoinsVideo, false);
		}, MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
	}

	private void OnButtonBuyCurrencyClicked()
	{
		AssistantPackShopMenu.OpenState position;
		switch (AttemptedSpendAmount.CurrencyType)
		{
			// Coins and Prem both open the shop at its coins section; any other currency throws.
			case InGameCurrencies.Coins:
			case InGameCurrencies.Prem:
				position = AssistantPackShopMenu.OpenState.Coins;
				break;
			default:
				throw new Exception();
		}

		var menu = MenuManager.Instance.GetMenu<AssistantPackShopMenu>();
		// An open shop is reused: this menu closes and the shop scrolls to the offer for the
		// amount; otherwise the shop is presented and initialized with that position and amount.
		if (menu.IsShowing)
		{
			// close itself and open already initialized shop
			RaiseMenuClosed();
			menu.ScrollToGold(AttemptedSpendAmount);
		}
		else
		{
			// shop is not initialized, init it with scroll to correct place
			MenuManager.Instance.Present<AssistantPackShopMenu>(m =>
			{
				m.Init(position, false, AttemptedSpendAmount);
			}, MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
		}
	}
}
