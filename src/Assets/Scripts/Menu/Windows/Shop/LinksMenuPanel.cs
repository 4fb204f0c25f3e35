/*
 * Init sets the panel's kind and icon, SetCurrency may pick the currency to name, and UpdatePanel
 * then fills the texts and grays the button, so Init must come before UpdatePanel. Texts come from
 * keys built from the kind's name, with the currency's localized name formatted into them. A click
 * on a gray button does nothing. Otherwise the kind's menu, if it has one, is presented and then
 * ButtonClicked is raised.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// A panel of a links menu: one way to get what the player lacks (a time box, a video, a pack, the seller...).
// Its button opens the menu of that way where there is one; the links menu handles the others through ButtonClicked.
public class LinksMenuPanel : MonoBehaviour
{
    public enum LinksMenuPanelType
    {
        getCurrencyFromTimeBox,
        watchCurrencyVideo,
        currencyPack,
        applyToTheSeller,
        mission,
        facebookFuel,
        MilitaryCasePack,
        watchStaminaVideo,
        openDeadahead
    }

    public event Action ButtonClicked = () => { };

    [SerializeField] private TextV2 textCaption;
    [SerializeField] private TextV2 textDescription;
    [SerializeField] private Image icon;
    [SerializeField] private SpriteHolder icons;
    [SerializeField] private GreenButton button;

    private LinksMenuPanelType panelType;
    /// <summary>
    /// Named in the texts until SetCurrency is given a CurrenciesMenu.
    /// </summary>
    private InGameCurrencies currency = InGameCurrencies.Coins;

    private string LocalizationKey
    {
        get { return "gui.menu.links." + panelType; }
    }

    private void Awake()
    {
        button.onClick.AddListener(OnButtonClicked);
    }

    public void Init(LinksMenuPanelType panelType)
    {
        this.panelType = panelType;
        icon.sprite = icons.GetSprite(panelType.ToString());
    }

    public void SetCurrency(LinksMenu menu)
    {
        var currenciesMenu = menu as CurrenciesMenu;
        // Other links menus leave the currency as it was, Coins by default.
        if (currenciesMenu != null)
            currency = currenciesMenu.AttemptedSpendAmount.CurrencyType;
    }

    public void UpdatePanel()
    {
        var currencyName = LocalizationManager.Instance.Get("currency." + currency);
        // The localized caption's {0} receives the currency name; for a watchCurrencyVideo panel
        // the key is "gui.menu.links.watchCurrencyVideo.caption".
        textCaption.text = string.Format(LocalizationManager.Instance.Get(LocalizationKey + ".caption"), currencyName);
        textDescription.text = string.Format(LocalizationManager.Instance.Get(LocalizationKey + ".description"), currencyName);
        button.Text.text = LocalizationManager.Instance.Get(LocalizationKey + ".button");
        button.IsGray = !IsAvailable();
    }

    private bool IsAvailable()
    {
        // Only the time-box kind can be unavailable: it needs the feature on and a box ready to
        // claim, and every other kind counts as available.
        if (panelType == LinksMenuPanelType.getCurrencyFromTimeBox)
            return TimeBoxes.Instance.IsFeatureAvailable && TimeBoxes.Instance.CanClaim;

        return true;
    }

    private void OnButtonClicked()
    {
        if (button.IsGray)
            return;

        switch (panelType)
        {
            case LinksMenuPanelType.getCurrencyFromTimeBox:
                // The presented menu hides all open menus and restores them when it is closed.
                MenuManager.Instance.Present<TimeBoxesMenu>(m => m.Init(), MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
                break;
            case LinksMenuPanelType.MilitaryCasePack:
                MenuManager.Instance.Present<AssistantPackShopMenu>(m => m.Init(AssistantPackShopMenu.OpenState.ShopButton, false),
                    MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
                break;
            case LinksMenuPanelType.applyToTheSeller:
                MenuManager.Instance.Present<AssistantPackShopMenu>(m => m.Init(AssistantPackShopMenu.OpenState.Seller, false),
                    MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
                break;
        }
        // Raised for every kind that passes the gray check, including the kinds with no menu of
        // their own.
        ButtonClicked();
    }
}
