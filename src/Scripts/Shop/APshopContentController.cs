/*
 * Drives one shop bundle card. Init binds the bundle type, looks up its billing product id and
 * hooks the buy button. Enabled subscribes to purchase and product-info events and fills the
 * labels, discount display and price, and Disabled removes those subscriptions. A buy click
 * requests payment only if neither this bundle nor one with the same content was bought. A
 * purchase event for this bundle starts the flying-reward animation from the card's start points,
 * and product info for this product refreshes the price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class APshopContentController
{
	private const int TextDiscountSection = -1;

	private const int X2Section = 0;

	private const int X3Section = 1;

	private const int X4Section = 2;

	/// <summary>
	/// Maps a discount percent to a value-section index: 2, 3 and 4 select sections 0, 1 and 2, 50
	/// selects 0 and 75 selects 2. A percent missing from the map makes the lookup in Enabled throw
	/// KeyNotFoundException.
	/// </summary>
	private readonly Dictionary<int, int> discountMap = new Dictionary<int, int>
	{
		{ 2, 0 },
		{ 3, 1 },
		{ 4, 2 },
		{ 50, 0 },
		{ 75, 2 }
	};

	private InitInfo initInfo;

	private Shop.ShopBundleType bundleType;

	private Billing.ProductId productID;

	public bool ControllerEnabled { get; set; }

	public void Init(InitInfo initInfo)
	{
		// Uses the bundle type stored in InitInfo.
		Init(initInfo, initInfo.BundleType);
	}

	public void Init(InitInfo initInfo, Shop.ShopBundleType bundleType)
	{
		this.initInfo = initInfo;
		this.bundleType = bundleType;
		// If no entry has this bundle type, FirstOrDefault returns a default pair, so productID
		// becomes the default ProductId value.
		productID = Billing.InAppShopBundle.BundlesProductIds.FirstOrDefault((KeyValuePair<Billing.ProductId, Shop.ShopBundleType> c) => c.Value == bundleType).Key;
		initInfo.ButtonBuy.onClick.AddListener(BuyClick);
	}

	/// <summary>
	/// Requires Init first. Every call adds the event handlers again, so each call should be
	/// balanced by Disabled.
	/// </summary>
	public void Enabled()
	{
		Shop.Instance.ShopBundleBought += ShopBundleBought;
		Billing.StoreService.Instance.ProductInfoReceived += OnProductInfoReceived;
		Shop.ShopBundleInfo shopBundleInfo = Shop.Instance.GetShopBundleInfo(bundleType);
		Shop.ShopBundleCategory shopBundleCategory = Shop.GetShopBundleCategory(bundleType);
		if (initInfo.CurrencyRewardPanelPlace != null)
		{
			RewardPanel instance = initInfo.CurrencyRewardPanelPlace.GetInstance<RewardPanel>();
			instance.Set(shopBundleInfo.Currencies, false, false);
		}
		// Regular packs hide the value sections (index -1) and show the star with the shop-bundle
		// discount text. Random value packs hide the star and pick a section from the value-pack
		// discount.
		if (shopBundleCategory != Shop.ShopBundleCategory.RandomValuePack)
		{
			if (initInfo.ValueSections != null)
			{
				initInfo.ValueSections.ActiveSectionIndex = -1;
			}
			if (initInfo.DiscountStarObject != null)
			{
				initInfo.DiscountStarObject.SetActive(true);
			}
			string discountPercentText = DiscountsManager.Instance.GetDiscountPercentText(Discount.ServiceTypes.ShopBundle);
			TrySetText(initInfo.LabelDiscount, discountPercentText);
		}
		else
		{
			if (initInfo.DiscountStarObject != null)
			{
				initInfo.DiscountStarObject.SetActive(false);
			}
			if (initInfo.ValueSections != null)
			{
				initInfo.ValueSections.ActiveSectionIndex = discountMap[DiscountsManager.Instance.GetDiscountPercent(Discount.ServiceTypes.ValuePack)];
			}
		}
		// Shows how many units the bundle unlocks, which is the length of the returned array.
		TrySetText(initInfo.LabelUnitsCount, Shop.Instance.GetUnitsUnlockingByShopBundle(bundleType).Length.ToString());
		TrySetText(initInfo.LabelLegBoxesCount, shopBundleInfo.LegBoxes.ToString());
		TrySetText(initInfo.LabelMilPacksCount, shopBundleInfo.MilPacks.ToString());
		// The price shown now may be replaced later when OnProductInfoReceived gets data for this
		// product.
		Billing.InApp inAppById = Billing.StoreService.Instance.GetInAppById(productID);
		UpdatePrice(inAppById);
		ControllerEnabled = true;
	}

	private void UpdatePrice(Billing.InApp iap)
	{
		initInfo.LabelButtonBuy.text = iap.GetPriceString(iap.Price, null, "C");
	}

	private void TrySetText(TextV2 label, string text)
	{
		// Unity's overloaded == treats destroyed objects as null, so unassigned or destroyed
		// optional labels are skipped.
		if (!(label == null))
		{
			label.text = text;
		}
	}

	public void Disabled()
	{
		Shop.Instance.ShopBundleBought -= ShopBundleBought;
		Billing.StoreService.Instance.ProductInfoReceived -= OnProductInfoReceived;
		ControllerEnabled = false;
	}

	private void BuyClick()
	{
		// An already owned bundle only logs a warning; no payment request is made.
		if (Shop.Instance.IsShopBundleBought(bundleType) || Shop.Instance.IsSameContentBundleBought(bundleType))
		{
			Debug.LogWarning("Bundle or same content bundle already bought: " + bundleType);
		}
		else
		{
			Billing.StoreService.Instance.RequestPayment(productID);
		}
	}

	private void OnProductInfoReceived(Billing.InApp iap)
	{
		if (iap.ProductId == productID)
		{
			UpdatePrice(iap);
		}
	}

	private void ShopBundleBought(Shop.ShopBundleType bundle)
	{
		if (bundle == bundleType)
		{
			// The reward panel is passed only when a place for it is configured; otherwise null
			// goes to the flying-money animation.
			MenuManager.Instance.FlyingMoney.GiveRewardByShopBundle(bundle, Shop.Instance.GetShopBundleInfo(bundleType), initInfo.ButtonBuy, (!(initInfo.CurrencyRewardPanelPlace == null)) ? initInfo.CurrencyRewardPanelPlace.GetInstance<RewardPanel>() : null, initInfo.MilPacksStart, initInfo.LegBoxesStart, initInfo.PaintsStart);
		}
	}

	/// <summary>
	/// Holds the card's inspector references. BundleType and Product are auto-properties, which
	/// Unity does not serialize, so they must be set in code.
	/// </summary>
	[Serializable]
	public class InitInfo
	{
		[SerializeField]
		private Button buttonBuy;

		[SerializeField]
		private TextV2 labelButtonBuy;

		[SerializeField]
		private Image packsStart;

		[SerializeField]
		private Image legBoxesStart;

		[SerializeField]
		private TextV2 labelPacksCount;

		[SerializeField]
		private SectionSelector valueSections;

		[SerializeField]
		private GameObject discountStarObject;

		[SerializeField]
		private TextV2 labelDiscount;

		[SerializeField]
		private TextV2 labelUnitsCount;

		[SerializeField]
		private TextV2 labelLegBoxesCount;

		[SerializeField]
		private Transform paintsStart;

		[SerializeField]
		private PrefabInstance currencyRewardPanelPlace;

		public Shop.ShopBundleType BundleType { get; set; }

		public Billing.ProductId Product { get; set; }

		public Button ButtonBuy
		{
			get
			{
				return buttonBuy;
			}
		}

		public TextV2 LabelButtonBuy
		{
			get
			{
				return labelButtonBuy;
			}
		}

		public Image MilPacksStart
		{
			get
			{
				return packsStart;
			}
		}

		public Image LegBoxesStart
		{
			get
			{
				return legBoxesStart;
			}
		}

		public TextV2 LabelMilPacksCount
		{
			get
			{
				return labelPacksCount;
			}
		}

		public SectionSelector ValueSections
		{
			get
			{
				return valueSections;
			}
		}

		public GameObject DiscountStarObject
		{
			get
			{
				return discountStarObject;
			}
		}

		public TextV2 LabelDiscount
		{
			get
			{
				return labelDiscount;
			}
		}

		public TextV2 LabelUnitsCount
		{
			get
			{
				return labelUnitsCount;
			}
		}

		public TextV2 LabelLegBoxesCount
		{
			get
			{
				return labelLegBoxesCount;
			}
		}

		public Transform PaintsStart
		{
			get
			{
				return paintsStart;
			}
		}

		public PrefabInstance CurrencyRewardPanelPlace
		{
			get
			{
				return currencyRewardPanelPlace;
			}
		}
	}
}
