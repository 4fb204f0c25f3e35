/*
 * Shows a purchase confirmation window for one Product, choosing between a shop-product layout
 * (sprite, title, light and reward panel) and a single-reward layout based on the product's
 * category. Init must run before use, because it stores the product that the info toggle, the
 * payment callback and the buy button all read. While enabled, the menu listens for payments and
 * closes itself when a payment is for the stored product. At most one info balloon is tracked in
 * balloonMessage, and the background click, the buy press, Hide, OnDisable and the toggle going
 * off all close it through CloseAllBalloons.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BuyMenu : WindowMenu
{
	/// <summary>
	/// Layout variant; each value maps to one of the section indices below.
	/// </summary>
	private enum Mode
	{
		ShopProduct,
		SingleReward,
	}

	/// <summary>
	/// Values given to sectionSelector.ActiveSectionIndex for ShopProduct and SingleReward
	/// respectively.
	/// </summary>
	private const int SectionProduct = 0;
	private const int SectionSingleReward = 1;

	[SerializeField] private TextV2 caption;
	[SerializeField] private RectTransform transformBackground;
	[SerializeField] private TextV2 textContains;
	[SerializeField] private Image imageProduct;
	[SerializeField] private TextV2 textTitle;
	[SerializeField] private RewardPanel rewardPanel;
	[SerializeField] private ButtonBuyProduct buttonBuyProduct;
	[SerializeField] private Button buttonBackground;
	[SerializeField] private SectionSelector sectionSelector;
	[SerializeField] private SingleQuestReward singleQuestReward;
	[SerializeField] private Image imageLight;

    private Product product;
	private BalloonMessage balloonMessage;

	/// <summary>
	/// PremPack, CoinPack, OneShopBox and Tickets always use the shop layout. Deals use it only
	/// when the reward is a single shop box. Every other category falls through to SingleReward.
	/// </summary>
	private static Mode FindModeForProduct(Product product)
	{
		switch (product.Category)
		{
			case ProductId.ProductCategory.PremPack:
				return Mode.ShopProduct;
			case ProductId.ProductCategory.CoinPack:
				return Mode.ShopProduct;
			case ProductId.ProductCategory.OneShopBox:
				return Mode.ShopProduct;
			case ProductId.ProductCategory.Tickets:
				return Mode.ShopProduct;
			case ProductId.ProductCategory.Deals:
				return product.Reward.IsOneShopBox() ? Mode.ShopProduct : Mode.SingleReward;
			default:
				return Mode.SingleReward;
		}
	}
	
	protected override void Awake()
	{
		base.Awake();

		// Besides this button, a matching payment in OnPaymentReceived also closes the menu
		// through RaiseMenuClosed.
		FullscreenCloseButtonClicked.AddListener(() => RaiseMenuClosed());
		caption.text = LocalizationManager.Instance.Get("gui.buyQuestion");
		textContains.text = LocalizationManager.Instance.Get("contains");
		rewardPanel.ToggleInfoClicked += OnToggleInfoClicked;
		buttonBackground.onClick.AddListener(OnBackgroundButtonClicked);
	}

	public void Init(Product product)
	{
        this.product = product;

		switch (FindModeForProduct(product))
		{
			case Mode.ShopProduct:
                sectionSelector.ActiveSectionIndex = SectionProduct;
				caption.gameObject.SetActive(false);
				// The shop layout shifts the background to -46 and the single-reward layout sets
				// it back to 0, so calling Init again with the other mode does not keep a stale
				// offset.
				transformBackground.SetAnchoredPosY(-46);
				InitRewardPanel();
				Sprite spriteProduct = ProductsManager.GetSpriteForProduct(product);
				imageProduct.SetSprite(spriteProduct);
				// Refresh is called after the new sprite is assigned, so it works from the current
				// image.
				imageProduct.GetComponent<MoveImagePivotToAnchor>().Refresh();
				textTitle.text = ProductsManager.GetTitleForProduct(product);
				imageLight.gameObject.SetActive(true);
				imageLight.SetSprite(ProductsManager.GetLightSpriteForProduct(product));
				break;
			case Mode.SingleReward:
                sectionSelector.ActiveSectionIndex = SectionSingleReward;
				caption.gameObject.SetActive(true); ;
				transformBackground.SetAnchoredPosY(0);
				singleQuestReward.Init(product.Reward);
				imageLight.gameObject.SetActive(false);
				break;
		}


        // The pre-handler closes any open balloon before the button proceeds, and it always
        // returns true.
        buttonBuyProduct.Init(product, ButtonBuyProductPreHandler);
	}

	/// <summary>
	/// Payments are only observed while the menu is enabled; OnDisable unsubscribes.
	/// </summary>
	private void OnEnable()
	{
		ProductsManager.Instance.PaymentReceived += OnPaymentReceived;
	}

	private void OnDisable()
	{
		ProductsManager.Instance.PaymentReceived -= OnPaymentReceived;
		CloseAllBalloons();
	}

	public override void Show()
	{
		base.Show();
	}

	public override void Hide()
	{
		CloseAllBalloons();
	    base.Hide();
	}

	/// <summary>
	/// For a one-shop-box reward, the panel shows the box's contents from
	/// Shop.GetBoxRewardsAsQuestReward and passes isShopBox as true; otherwise it shows the product
	/// reward as is.
	/// </summary>
	private void InitRewardPanel()
	{
		QuestReward reward;
		bool isShopBox;
		if (product.Reward.IsOneShopBox())
		{
			// The box is the first pack entry whose count is 1. First throws if no entry has count
			// 1.
			Shop.Box box = product.Reward.Packs.First(p => p.Value == 1).Key;
			reward = Shop.Instance.GetBoxRewardsAsQuestReward(box);
			isShopBox = true;
		}
		else
		{
			reward = product.Reward;
			isShopBox = false;
		}

		rewardPanel.Set(reward, isShopBox, false);
	}

	/// <summary>
	/// Opens a balloon only when the toggle turns on and none exists, and closes it when the toggle
	/// turns off. The text key is "shop.boxInfo." plus the box name, so Shop_Box1 gives
	/// "shop.boxInfo.Shop_Box1".
	/// </summary>
	private void OnToggleInfoClicked(Toggle toggle)
	{
		if (balloonMessage == null && toggle.isOn)
		{
			Shop.Box shopBox = product.Reward.Packs.First(p => p.Value == 1).Key;
			string infoText = LocalizationManager.Instance.Get("shop.boxInfo." + shopBox);
			balloonMessage = MapController.Instance.BalloonMsgManager.SpawnBalloon(
				infoText, rewardPanel.ToggleInfo.transform, Corners.CornerType.Bottom, true, 3.0f, false, true);
			// When the balloon closes on its own, this turns the toggle off so the next tap opens
			// a new one. The null checks cover the case where the panel or toggle has already been
			// destroyed.
			balloonMessage.Closed += delegate
			{
                if(rewardPanel != null && rewardPanel.ToggleInfo != null)
    				rewardPanel.ToggleInfo.isOn = false;
			};
			balloonMessage.transform.SetParent(transform);
		}
		else if (balloonMessage != null && !toggle.isOn)
		{
			CloseAllBalloons();
		}
	}

	private void OnBackgroundButtonClicked()
    {
		CloseAllBalloons();
	}

	bool ButtonBuyProductPreHandler(ButtonBuyProduct button)
	{
		CloseAllBalloons();
		return true;
	}

	/// <summary>
	/// Clearing the field after Close lets the next toggle-on spawn a fresh balloon instead of
	/// reusing the closing one.
	/// </summary>
	public void CloseAllBalloons()
	{
		if (balloonMessage != null)
		{
			balloonMessage.Close(0.1f);
			balloonMessage = null;
		}

	}

	private void OnPaymentReceived(ProductsManager.Purchase purchase)
	{
		// Compares Product references, not ids.
		if (purchase.Product == product)
		{
			RaiseMenuClosed();
		}

	}
}
