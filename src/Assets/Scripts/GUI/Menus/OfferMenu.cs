/*
 * Shows a purchasable shop bundle offer and drives its purchase. InitActiveShopBundle, or a direct
 * call to InitShopBundle, resolves the bundle's content, product and info through AssignBundle.
 * SerializeLoad then rearranges every OfferMenuElement child and swaps the background for that
 * content, before labels, paints, unit costs and ability buttons are filled in. Many labels are
 * written only when their object is active in the hierarchy, so the loaded layout decides which
 * ones appear. Buying is accepted only after ShowCompleted; while enabled, the menu follows store
 * price updates and purchase of its bundle, which plays the reward animation and then closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class OfferMenu : WindowMenu
{
	/// <summary>
	/// The integer values index each OfferMenuElement's saved layouts, and the names pick
	/// background sprites and localization keys, so reordering or inserting values shifts stored
	/// layouts.
	/// </summary>
	public enum Content
	{
		None = 0,
		Starter,
		Swat,
		Circus,
		Specops,
		Heist,
		Agent
	}

	[SerializeField]
	private SpriteHolder bgHolder;
	[SerializeField]
	private Image bgImage;

	[SerializeField]
	private Button buttonBuy;

	[SerializeField]
	private Image saleStar;
	[SerializeField]
	private TextV2 saleLabel;
	[SerializeField]
	private TextV2 buttonBuyLabel;
	[SerializeField]
	private TextV2 noDiscountPriceLabel;

	[SerializeField]
	private TextV2 smallTopLabel;
	[SerializeField]
	private TextV2 titleLabel;

	[SerializeField]
	private TextV2 milPacksCountLabel;
	[SerializeField]
	private TextV2 legBoxesCountLabel;

	[SerializeField]
	private TextV2 descriptionLabel;
	[SerializeField]
	private TextV2 incredibleSaleLabel;
	[SerializeField]
	private TextV2 busSkinLabel;

	[SerializeField]
	private TextV2 abilityDescriptionLabel;

	[SerializeField]
	private TextV2 automaticUpgradeLabelTop;
	[SerializeField]
	private TextV2 automaticUpgradeLabelBottom;

	[SerializeField]
	private ShopBundleTimer timer;

	[SerializeField]
	private PrefabInstance currencyRewardPrefabInstance;

	[SerializeField]
	private OfferMenuElement[] elements;

	[SerializeField]
	private Image milPacksStart;
	[SerializeField]
	private Image legBoxesStart;
	[SerializeField]
	private Image[] paintImages;
	[SerializeField]
	private Transform paintsStart;

	[SerializeField]
	private PrefabInstance[] costManaPrefabInstances;

	[SerializeField]
	private PrefabInstance[] abilityBundlePrefabInstances;
	[SerializeField]
	private PrefabInstance[] abilityEachUnitPrefabInstances;

	[SerializeField]
	private Button closeBalloonsButton;

	/// <summary>
	/// Buttons set up by the latest InitShopBundle; the next init unsubscribes and hides them
	/// before creating new ones.
	/// </summary>
	private List<UnitAbilityButton> currentAbilityButtons = new List<UnitAbilityButton>();

	private Shop.ShopBundleType CurrentBundle { get; set; }
	private OfferMenu.Content CurrentContent { get; set; }
	private string CurrentContentStr { get; set; }
	private Billing.ProductId CurrentProduct { get; set; }
	private Billing.InApp CurrentInApp { get; set; }
	private Shop.ShopBundleInfo CurrentInfo { get; set; }

	private RewardPanel CurrencyRewardPanel { get; set; }

	/// <summary>
	/// Set in ShowCompleted; BuyClick does nothing while it is false.
	/// </summary>
	public bool IsMenuReadyForRequestPayment { get; private set; }

	private int DiscountValue { get; set; }

	/// <summary>
	/// StarterSale maps to Starter; any other bundle type is parsed by name into Content, falling
	/// back to None.
	/// </summary>
	public static OfferMenu.Content ConvertSBTToContent(Shop.ShopBundleType bundleType)
	{
		if (bundleType == Shop.ShopBundleType.StarterSale)
		{
			return OfferMenu.Content.Starter;
		}
		else
		{
			return EnumUtils.TryParse(bundleType.ToString(), OfferMenu.Content.None, true);
		}
	}

	protected override void Awake()
	{
		base.Awake();

		FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);

		buttonBuy.onClick.AddListener(BuyClick);

		closeBalloonsButton.onClick.AddListener(CloseBalloons);
	}

	/// <summary>
	/// AssignBundle must come first because everything below reads the Current properties, and
	/// SerializeLoad must precede the activeInHierarchy checks since it decides which elements are
	/// active. discountText is shown as given, while discountValue is stored before UpdatePrice,
	/// which reads it.
	/// </summary>
	public void InitShopBundle(Shop.ShopBundleType bundle, string discountText, int discountValue)
	{
		AssignBundle(bundle);

		SerializeLoad(CurrentContent);

		DiscountValue = discountValue;

		UpdatePrice(CurrentInApp);

		buttonBuy.gameObject.SetActive(true);

		noDiscountPriceLabel.gameObject.SetActive(true);

		if (currencyRewardPrefabInstance.gameObject.activeInHierarchy)
		{
			CurrencyRewardPanel = currencyRewardPrefabInstance.GetInstance<RewardPanel>();
			CurrencyRewardPanel.Set(CurrentInfo.Currencies, false, false);
		}

		if (timer.gameObject.activeInHierarchy)
		{
			timer.Init(CurrentBundle, false, Discount.ServiceTypes.ShopBundle);
		}

		if (smallTopLabel.gameObject.activeInHierarchy)
		{
			smallTopLabel.text = LocalizationManager.Instance.Get("gui.menu.shop.content.topTitle.{0}", CurrentContentStr);
		}

		if (titleLabel.gameObject.activeInHierarchy)
		{
			titleLabel.text = LocalizationManager.Instance.Get("gui.menu.shop.content.title.{0}", CurrentContentStr);
		}

		if (descriptionLabel.gameObject.activeInHierarchy)
		{
			descriptionLabel.text = LocalizationManager.Instance.Get("gui.menu.shop.content.descr.{0}", CurrentContentStr);
		}

		bool haveMilPacks = CurrentInfo.MilPacks != 0;
		// A mismatch between the loaded layout and the bundle info only logs a warning; the label
		// is still filled only if it is active.
		if (milPacksCountLabel.gameObject.activeInHierarchy != haveMilPacks)
		{
			Debug.LogWarning(string.Format("Detected MilPacks ({0}) in {1} but UI activeInHierarchy != haveMilPacks", CurrentInfo.MilPacks, CurrentBundle));
		}
		if (milPacksCountLabel.gameObject.activeInHierarchy)
		{
			milPacksCountLabel.text = CurrentInfo.MilPacks.ToString();
		}

		bool haveLegBoxes = CurrentInfo.LegBoxes != 0;
		if (legBoxesCountLabel.gameObject.activeInHierarchy != haveLegBoxes)
		{
			Debug.LogWarning(string.Format("Detected LegBoxes ({0}) in {1} but UI activeInHierarchy != haveLegBoxes", CurrentInfo.LegBoxes, CurrentBundle));
		}
		if (legBoxesCountLabel.gameObject.activeInHierarchy)
		{
			legBoxesCountLabel.text = CurrentInfo.LegBoxes.ToString();
		}
			
		if (busSkinLabel.gameObject.activeInHierarchy)
		{
			busSkinLabel.text = LocalizationManager.Instance.Get("gui.menu.shop.content.skinText");
		}

		PaintManager.Paint[] paints = Shop.Instance.GetPaintsUnlockingByShopBundle(CurrentBundle);

		// Paint i fills paintImages[i] and unit i fills costManaPrefabInstances[i], so the
		// bundle's counts must not exceed those arrays.
		for (int i = 0; i < paints.Length; ++i)
		{
			PaintManager.Paint paint = paints[i];

			Sprite sprite = MenuManager.Instance.FlyingMoney.PaintsHolder.GetSprite(PaintManager.SpriteName(paint));
			paintImages[i].sprite = sprite;
			paintImages[i].SetNativeSize();
		}

		var units = Shop.Instance.GetUnitsUnlockingByShopBundle(CurrentBundle);

		for (int i = 0; i < units.Length; ++i)
		{
			CreatureTemplate.CreatureType unit = units[i];

			var inst = costManaPrefabInstances[i].GetInstance<CostMana>();
			inst.Init(UnitsManager.Instance.GetUnitCost(unit));
		}

		saleLabel.text = discountText;
		saleStar.gameObject.SetActive(true);

		// Handlers of the previous init's buttons are removed before clearing, so a reused
		// instance is not subscribed twice when CreateAbilityButton adds it again.
		foreach (var item in currentAbilityButtons)
		{
			item.BalloonCreated -= OnAbilityButtonBalloonCreated;
			item.RequestCloseBalloons -= CloseBalloons;
			item.gameObject.SetActive(false);
		}

		currentAbilityButtons.Clear();

		closeBalloonsButton.gameObject.SetActive(false);

		UnitAbilitiesManager.Ability[] abilitiesBundle = null;

		// Only a bundle with more than one unit shows shared bundle abilities; with one unit the
		// empty array sends every ability of that unit to the per-unit slots.
		if (units.Length > 1)
		{
			abilitiesBundle = UnitAbilitiesManager.Instance.GetAbilitiesForBundle(CurrentBundle);
			for (int i = 0; i < abilitiesBundle.Length; ++i)
			{
				var prefab = abilityBundlePrefabInstances[i];
				CreateAbilityButton(prefab, abilitiesBundle[i]);
			}
		}
		else
		{
			abilitiesBundle = new UnitAbilitiesManager.Ability[0];
		}

		// The slot index runs across all units, so per-unit slots fill consecutively: two units
		// with 2 and 3 remaining abilities use slots 0–1 and 2–4.
		int instanceIndex = 0;
		foreach (var type in units)
		{
			var unlockedAbilities = UnitAbilitiesManager.Instance.GetAbilitiesForUnit(
				UnitsManager.Instance.GetCreature(type));

			// Abilities already shown as bundle abilities are left out of each unit's list.
			var abilities =
				unlockedAbilities.Where(a => !abilitiesBundle.Contains(a))
								 .ToArray();
			
			foreach (var ability in abilities)
			{
				var prefab = abilityEachUnitPrefabInstances[instanceIndex];

				CreateAbilityButton(prefab, ability);

				instanceIndex++;
			}
		}

		if (abilityDescriptionLabel.gameObject.activeInHierarchy)
		{
			abilityDescriptionLabel.text = LocalizationManager.Instance.Get("gui.menu.shop.content.abilityDescr");
		}

		if (automaticUpgradeLabelTop.gameObject.activeInHierarchy)
		{
			automaticUpgradeLabelTop.text = LocalizationManager.Instance.Get("gui.menu.shop.content.autoUpgrade");
		}

		if (automaticUpgradeLabelBottom.gameObject.activeInHierarchy)
		{
			automaticUpgradeLabelBottom.text = LocalizationManager.Instance.Get("gui.menu.shop.content.autoUpgrade");
		}
	}

	/// <summary>
	/// Each button made here is tracked in currentAbilityButtons, which is how CloseBalloons and
	/// the next init reach it.
	/// </summary>
	private void CreateAbilityButton(PrefabInstance prefab, UnitAbilitiesManager.Ability ability)
	{
		var inst = prefab.GetInstance<UnitAbilityButton>();
		inst.gameObject.SetActive(true);
		inst.BalloonCreated += OnAbilityButtonBalloonCreated;
		inst.RequestCloseBalloons += CloseBalloons;
		inst.Setup(ability);
		currentAbilityButtons.Add(inst);
	}

	private void OnAbilityButtonBalloonCreated()
	{
		closeBalloonsButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// Throws when no bundle is active; otherwise marks the current shop bundle discount as
	/// watched, logs the view, and initializes with that discount's text and percent.
	/// </summary>
	public void InitActiveShopBundle()
	{
		var bundle = Shop.Instance.ActiveShopBundle;
		if (bundle == Shop.ShopBundleType.None)
		{
			throw new Exception("OfferMenu: trying to init but activeBundle is None");
		}

		var activeDiscount = DiscountsManager.Instance
							  .Services[Discount.ServiceTypes.ShopBundle].Current;

		Analytics.Instance.LogWatchOffer(bundle);

		activeDiscount.IsWatched = true;

		InitShopBundle(bundle,
					   DiscountsManager.Instance.GetDiscountPercentText(Discount.ServiceTypes.ShopBundle),
					   DiscountsManager.Instance.GetDiscountPercent(Discount.ServiceTypes.ShopBundle));
	}

	private void AssignBundle(Shop.ShopBundleType bundle)
	{
		CurrentBundle = bundle;
		CurrentContent = ConvertSBTToContent(CurrentBundle);
		CurrentContentStr = CurrentContent.ToString();

		// First throws InvalidOperationException when no product id maps to this bundle.
		CurrentProduct = Billing.InAppShopBundle.BundlesProductIds
							.First(pair => pair.Value == CurrentBundle).Key;

		CurrentInApp = Billing.StoreService.Instance.GetInAppById(CurrentProduct);

		CurrentInfo = Shop.Instance.GetShopBundleInfo(CurrentBundle);
	}

	/// <summary>
	/// Subscriptions are tied to enable and removed in OnDisable, so a hidden menu does not react
	/// to store or shop events.
	/// </summary>
	private void OnEnable()
	{
		Billing.StoreService.Instance.ProductInfoReceived += OnProductInfoReceived;

		Shop.Instance.ShopBundleBought += ShopBundleBought;
	}

	private void OnDisable()
	{
		// Balloons are closed on disable so none is still open when the menu is shown again.
		CloseBalloons();
		
		Billing.StoreService.Instance.ProductInfoReceived -= OnProductInfoReceived;

		Shop.Instance.ShopBundleBought -= ShopBundleBought;
	}

	public override void ShowCompleted()
	{
		base.ShowCompleted();

		IsMenuReadyForRequestPayment = true;
	}

	private void OnProductInfoReceived(Billing.InApp iap)
	{
		// The store can report any product; only the current product updates the price labels.
		if (iap.ProductId != CurrentProduct)
		{
			return;
		}

		UpdatePrice(iap);
	}

	private void ShopBundleBought(Shop.ShopBundleType bundle)
	{
		if (bundle != CurrentBundle)
		{
			return;
		}

		// hide
		noDiscountPriceLabel.gameObject.SetActive(false);
		saleStar.gameObject.SetActive(false);

		// The reward animation starts from the buy button, the currency panel and the start
		// markers, and the menu closes only when it calls ShopBundleBoughtComplete.
		MenuManager.Instance.FlyingMoney.GiveRewardByShopBundle(bundle,
			CurrentInfo,
			buttonBuy,
			CurrencyRewardPanel,
			milPacksStart,
			legBoxesStart,
			paintsStart,
			ShopBundleBoughtComplete);
	}

	private void ShopBundleBoughtComplete()
	{
		RaiseMenuClosed();
	}

	private void UpdatePrice(Billing.InApp iap)
	{
		// The buy label uses the reported price of iap, but the undiscounted price comes from
		// CurrentInApp's price and DiscountValue, rounded to a whole number with midpoints away
		// from zero (4.5 becomes 5) and shown with no decimals.
		buttonBuyLabel.text = iap.GetPriceString(iap.Price, null, "C");

		double priceWithoutDiscount = 
			Billing.StoreService.GetPriceWithoutDiscount(CurrentInApp.Price, DiscountValue);

		priceWithoutDiscount = Math.Round(priceWithoutDiscount,
																 MidpointRounding.AwayFromZero);

		noDiscountPriceLabel.text = iap.GetPriceString(priceWithoutDiscount, string.Empty, "C0");

		incredibleSaleLabel.text = LocalizationManager.Instance.Get("gui.menu.shop.content.sale");
	}

	private void BuyClick()
	{
		CloseBalloons();

		if (!IsMenuReadyForRequestPayment)
		{
			return;
		}
		
		// When either Shop check reports the bundle as already bought, only a warning is logged
		// and no payment is requested.
		if (
			Shop.Instance.IsShopBundleBought(CurrentBundle) ||
			Shop.Instance.IsSameContentBundleBought(CurrentBundle)
		)
		{
			Debug.LogWarning("Bundle or same content bundle already bought: " + CurrentBundle);
			return;
		}

		Billing.StoreService.Instance.RequestPayment(CurrentProduct);
	}

	public void CloseBalloons()
	{
		foreach (var item in currentAbilityButtons)
		{
			item.CloseBalloonInfoMessage();
		}

		closeBalloonsButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Includes inactive children, so elements hidden by an earlier load are still found.
	/// </summary>
	public void SearchElements()
	{
		elements = GetComponentsInChildren<OfferMenuElement>(true);
	}

	/// <summary>
	/// Saves every element's current layout under the given content; elements inactive at that
	/// moment save an empty slot.
	/// </summary>
	public void SerializeSave(OfferMenu.Content content)
	{
		foreach (var item in elements)
		{
			item.SerializeSave(content);
		}
	}

	public void SerializeLoad(OfferMenu.Content content)
	{
		foreach (var item in elements)
		{
			item.SerializeLoad(content);
		}

		// None clears the background sprite and collapses it to zero size; any other content uses
		// the sprite named after it at its native size.
		if (content == Content.None)
		{
			bgImage.sprite = null;				
			bgImage.rectTransform.sizeDelta = Vector2.zero;
		}
		else
		{
			bgImage.sprite = bgHolder.GetSprite(content.ToString());
			bgImage.SetNativeSize();
		}
	}
}
