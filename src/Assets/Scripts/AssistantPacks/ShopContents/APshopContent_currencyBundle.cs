/*
 * Content for the random currency bundle. Awake binds to the shop's active bundle, looks up its
 * product id, records its category, builds the content controller and picks the image section. It
 * also hides the last-chance label until the timer reports the bundle has ended. OnEnable picks
 * prem or coins title keys from the recorded category.
 */
using System.Linq;
using UnityEngine;

public class APshopContent_currencyBundle : AssistantPackShopContent
{
    [SerializeField]
    private TextV2 topTitle;
	[SerializeField]
	private TextV2 labelTitle;
	[SerializeField]
	private TextV2 labelDescription;
    [SerializeField]
    private SectionSelector sectionSelector;
    [SerializeField]
    private TextV2 labelOnlyNow;
    [SerializeField]
    private ShopBundleTimer timer;
    [SerializeField]
    private TextV2 labelLastChance;

    Shop.ShopBundleCategory bundleCategory;

	public APshopContent_currencyBundle()
	{
	}

    protected override void Awake()
    {
        this.InitInfo.BundleType = Shop.Instance.ActiveShopBundle;
        // This is a reverse lookup of the product map by bundle value. If no product matches,
        // FirstOrDefault returns a default pair and Product gets that pair's default Key.
        this.InitInfo.Product = Billing.InAppShopBundle.BundlesProductIds.Where(c => c.Value == this.InitInfo.BundleType).FirstOrDefault().Key;

        this.bundleCategory = Shop.GetShopBundleCategory(Shop.Instance.ActiveShopBundle);

        this.ContentController = new APshopContentController();
        this.ContentController.Init(this.InitInfo);

        var shopInfoBundle = Shop.Instance.GetShopBundleInfo(this.InitInfo.BundleType);
        // The bundle info's Image value is used directly as the section index.
        this.sectionSelector.ActiveSectionIndex = shopInfoBundle.Image;

        ((Component)this.labelLastChance).gameObject.SetActive(false);
        this.timer.EmptyText = true;
        // The label stays hidden after Awake and is shown only when the timer raises
        // SetAsBundleEnded.
        this.timer.SetAsBundleEnded += () => { ((Component)this.labelLastChance).gameObject.SetActive(true); };
    }

    protected override void OnEnable()
	{            
        base.OnEnable();

        // Any category other than RandomPremBundle uses the coins keys. The description always
        // uses the coins key.
        var topTitleKey = this.bundleCategory == Shop.ShopBundleCategory.RandomPremBundle ? "gui.menu.shop.content.premBundle.topTitle" : "gui.menu.shop.content.coinsBundle.topTitle";
        topTitle.text = LocalizationManager.Instance.Get(topTitleKey);
        var titleKey = this.bundleCategory == Shop.ShopBundleCategory.RandomPremBundle ? "gui.menu.shop.content.premBundle.title" : "gui.menu.shop.content.coinsBundle.title";
        labelTitle.text = LocalizationManager.Instance.Get(titleKey);
        labelDescription.text = LocalizationManager.Instance.Get("gui.menu.shop.content.coinsBundle.description");
        labelOnlyNow.text = LocalizationManager.Instance.Get("gui.menu.shop.content.onlyNow");
        labelLastChance.text = LocalizationManager.Instance.Get("gui.menu.shop.content.timer.lastChance");
    }
}
