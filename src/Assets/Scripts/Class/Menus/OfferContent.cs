/*
 * Fills a shop-bundle offer view for a Product: background and element layout per Content, buy
 * button, timer, localized labels, pack and box counts, paint sprites, unit costs and ability
 * buttons. Callers go through InitActiveShopBundle, which marks the ShopBundle discount as watched
 * and then runs InitShopBundle. A fresh init arms one analytics conversion event, which is logged
 * once, as bought when a payment with the same id arrives or as not bought on disable. That
 * payment also grants the reward and starts a flying-reward animation, whose completion raises
 * ShopBundleBuyCompleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class OfferContent : MonoBehaviour {

	/// <summary>
	/// Names are matched case-insensitively against ProductId short ids and used as sprite names in
	/// bgHolder. Values are cast to OfferMenu.Content by their underlying number.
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

	public enum Parent
	{
		OfferMenu,
		ShopMenu,
	}

	[SerializeField] private SpriteHolder bgHolder;
	[SerializeField] private Image bgImage;
	[SerializeField] private ButtonBuyProduct buttonBuy;
	[SerializeField] private Button buttonBackground;
	[SerializeField] private TextV2 smallTopLabel;
	[SerializeField] private TextV2 titleLabel;
	[SerializeField] private TextV2 milPacksCountLabel;
	[SerializeField] private TextV2 legBoxesCountLabel;
	[SerializeField] private TextV2 descriptionLabel;
	[SerializeField] private TextV2 busSkinLabel;
	[SerializeField] private TextV2 abilityDescriptionLabel;
	[SerializeField] private TextV2 automaticUpgradeLabelTop;
	[SerializeField] private TextV2 automaticUpgradeLabelBottom;
	[SerializeField] private ShopBundleTimer timer;
	[SerializeField] private RewardPanel currencyReward;
	[SerializeField] private OfferMenuElement[] elements;
	[SerializeField] private Image milPacksStart;
	[SerializeField] private Image legBoxesStart;
	[SerializeField] private Image[] paintImages;
	[SerializeField] private Transform paintsStart;
	[SerializeField] private CostMana[] costManaArray;
	[SerializeField] private PrefabInstance[] abilityBundlePrefabInstances;
	[SerializeField] private PrefabInstance[] abilityEachUnitPrefabInstances;
	/// <summary>
	/// Kept so a later init can unsubscribe and hide the old buttons, and so CloseBalloons can
	/// reach every shown button.
	/// </summary>
	private List<UnitAbilityButton> currentAbilityButtons = new List<UnitAbilityButton>();

	public event Action ShopBundleBuyCompleted = () => {};

	public Product Product { get; private set; }
	private Content CurrentContent { get; set; }
	private string CurrentContentStr { get; set; }
	
	private Parent parent;
	/// <summary>
	/// Set by a fresh init and cleared the first time LogOfferConversion runs, so each init logs at
	/// most one event.
	/// </summary>
	private bool isPendingOfferConversionEvent;



	
	/// <summary>
	/// StarterSale is special-cased; any other id whose ShortId matches no Content name yields
	/// None.
	/// </summary>
	public static Content ConvertProductIdToContent(ProductId productId)
	{
		if (productId == ProductId.StarterSale)
		{
			return Content.Starter;
		}
		else
		{
			return EnumUtils.TryParse<Content>(productId.ShortId.ToString(), Content.None, true);
		}
	}

	/// <summary>
	/// SerializeLoad must run before the activeInHierarchy checks below, because the element layout
	/// it applies decides which labels, timer and reward panel get filled.
	/// </summary>
	private void InitShopBundle(Product product)
	{
		// Prices are requested only for products backed by a store IAP id.
		if (!product.Cost.IapProductId.IsNone)
		{
			Billing.StoreService.Instance.RequestPrices();
		}
		AssignBundle(product);
		SerializeLoad(CurrentContent);
		buttonBuy.Init(Product, BuyButtonPreHandler);
		buttonBuy.gameObject.SetActive(true);
		buttonBackground.onClick.AddListener(OnButtonBackgroundClicked);
		if (currencyReward.gameObject.activeInHierarchy)
		{
			currencyReward.Set(product.Reward.ExtractCurrencies(), false, false);
		}
		if (timer.gameObject.activeInHierarchy)
		{
			timer.Init(Product.Id, false, Discount.ServiceTypes.ShopBundle);
		}
		if(smallTopLabel.gameObject.activeInHierarchy)
		{
			smallTopLabel.text = LocalizationManager.Instance.Get("gui.menu.shop.content.topTitle.{0}", new object[] { CurrentContentStr });
		}
		if (titleLabel.gameObject.activeInHierarchy) 
		{
			titleLabel.text = LocalizationManager.Instance.Get("gui.menu.shop.content.title.{0}", new object[] { CurrentContentStr });
		}
		if (descriptionLabel.gameObject.activeInHierarchy) 
		{
			descriptionLabel.text = LocalizationManager.Instance.Get("gui.menu.shop.content.descr.{0}", new object[] { CurrentContentStr });
		}
		
		int milPacksCount;
		// TryGetValue leaves 0 when the box is absent, so a missing entry and a zero count are
		// treated the same. A mismatch with the layout is only warned about.
		Product.Reward.Packs.TryGetValue(Shop.Box.Shop_Box1, out milPacksCount);
		bool haveMilPacks = milPacksCount != 0;
		if (milPacksCountLabel.gameObject.activeInHierarchy != haveMilPacks)
		{
			Debug.LogWarning(string.Format("Detected MilPacks ({0}) in {1} but UI activeInHierarchy != haveMilPacks", milPacksCount, Product.Id));
		}
		if (milPacksCountLabel.gameObject.activeInHierarchy)
		{
			milPacksCountLabel.text = milPacksCount.ToString();
		}

		int legBoxesCount;
		Product.Reward.Packs.TryGetValue(Shop.Box.LegBox, out legBoxesCount);
		bool haveLegBoxes = legBoxesCount != 0;
		if (legBoxesCountLabel.gameObject.activeInHierarchy != haveLegBoxes)
		{
			Debug.LogWarning(string.Format("Detected LegBoxes ({0}) in {1} but UI activeInHierarchy != haveLegBoxes", legBoxesCount, Product.Id));
		}
		if (legBoxesCountLabel.gameObject.activeInHierarchy)
		{
			legBoxesCountLabel.text = legBoxesCount.ToString();
		}

		if (busSkinLabel.gameObject.activeInHierarchy)
		{
			busSkinLabel.text = LocalizationManager.Instance.Get("gui.menu.shop.content.skinText");
		}

		List<PaintManager.Paint> paints = product.Reward.Paints.ToList();
		// Paints and units are placed by position, so paintImages and costManaArray need at least
		// as many slots as the reward has paints and units.
		for (int i = 0; i < paints.Count; i++)
		{
			PaintManager.Paint paint = paints[i];
			Sprite paintSprite = Game.Instance.FlyingRewardAnimator.PaintsHolder.GetSprite(PaintManager.SpriteName(paint));
			paintImages[i].SetSprite(paintSprite);
		}

		List<CreatureTemplate.CreatureType> units = product.Reward.Units;
		for (int i = 0; i < units.Count; i++)
		{
			CreatureTemplate.CreatureType unit = units[i];
			costManaArray[i].Init(UnitsManager.Instance.GetUnitCost(unit));
		}

		
		// Old buttons are unsubscribed and hidden before the list is cleared, so a re-init leaves
		// no stale buttons or handlers.
		foreach (var abilityButton in currentAbilityButtons)
		{
			abilityButton.RequestCloseBalloons -= CloseBalloons;
			abilityButton.gameObject.SetActive(false);
		}
		
		currentAbilityButtons.Clear();
		UnitAbilitiesManager.Ability[] abilitiesBundle = null;
		// Bundle-wide abilities are looked up only for multi-unit rewards; with one unit the set
		// stays empty, so all of that unit's abilities go to per-unit slots.
		if (units.Count > 1)
		{
			abilitiesBundle = UnitAbilitiesManager.Instance.GetAbilitiesForBundle(this.Product);
			for (int i = 0; i < abilitiesBundle.Length; i++)
			{
				CreateAbilityButton(abilityBundlePrefabInstances[i], abilitiesBundle[i]);
			}
		}
		else
		{
			abilitiesBundle = new UnitAbilitiesManager.Ability[0];
		}
		
		// k runs across all units' slots and skips abilities already shown for the bundle. For
		// example, with units {x,y} and {x,z} and bundle {x}, y goes to slot 0 and z to slot 1.
		int k = 0;
		foreach (CreatureTemplate.CreatureType unit in units)
		{
			foreach (UnitAbilitiesManager.Ability ability in UnitAbilitiesManager.Instance.GetAbilitiesForUnit(UnitsManager.Instance.GetCreature(unit))
				.Where(a => !abilitiesBundle.Contains(a)).ToArray())
			{
				CreateAbilityButton(abilityEachUnitPrefabInstances[k], ability);
				k++;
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


	void CreateAbilityButton(PrefabInstance prefab, UnitAbilitiesManager.Ability ability)
	{
		var abilityButton = prefab.GetInstance<UnitAbilityButton>();
			
		abilityButton.gameObject.SetActive(true);
		abilityButton.RequestCloseBalloons += CloseBalloons;

		abilityButton.Setup(ability);

		currentAbilityButtons.Add(abilityButton);
	}

	void OnAbilityButtonBalloonCreated()
	{
		
	}

	/// <summary>
	/// Does nothing when no ShopBundle discount is current; otherwise it shows
	/// Shop.ActiveShopBundleProduct as a fresh init.
	/// </summary>
	public void InitActiveShopBundle(Parent parent)
	{
		if (DiscountsManager.Instance.Services[Discount.ServiceTypes.ShopBundle].Current == null)
		{
            return;
		}
		Product activeBundle = Shop.Instance.ActiveShopBundleProduct;
		InitActiveShopBundle(activeBundle, parent, false);
	}

	/// <summary>
	/// Throws on a null product. Passing afterSaveState as true leaves the conversion event
	/// unarmed.
	/// </summary>
	public void InitActiveShopBundle(Product product, Parent parent, bool afterSaveState)
	{
		if (product == null)
		{
			throw new Exception("OfferMenuContent: trying to init but activeBundle is None");
		}
		this.parent = parent;
		if (!afterSaveState)
		{
			isPendingOfferConversionEvent = true;
		}
		DiscountsManager.Instance.Services[Discount.ServiceTypes.ShopBundle].Current.IsWatched = true;
		DiscountsManager.Instance.Services[Discount.ServiceTypes.ShopBundle].RequireAggressiveBanner = false;
		InitShopBundle(product);
	}
	
	private void AssignBundle(Product product)
	{
		Product = product;
		CurrentContent = ConvertProductIdToContent(Product.Id);
		CurrentContentStr = CurrentContent.ToString();
	}

	void OnEnable()
	{
		ProductsManager.Instance.PaymentReceived += OnPaymentReceived;
	}

	void OnDisable()
	{
		// If the event is still pending when the view is disabled, it is logged as not bought.
		LogOfferConversion(false);
		CloseBalloons();
		ProductsManager.Instance.PaymentReceived -= OnPaymentReceived;
	}

	private void OnPaymentReceived(ProductsManager.Purchase purchase)
	{
		// Matches by product Id, not by reference.
		if (purchase.Product.Id != Product.Id)
		{
			return;
		}
		LogOfferConversion(true);
		purchase.GiveReward(true);
		Game.Instance.FlyingRewardAnimator.AnimateShopBundle(Product, buttonBuy.transform, currencyReward, milPacksStart,
			legBoxesStart, paintsStart, new FlyingMoney.AnimPosition(bgImage), OnShopBundleBuyCompleted);
	}

	private void LogOfferConversion(bool bought)
	{
		if (isPendingOfferConversionEvent)
		{
			isPendingOfferConversionEvent = false;
			Analytics.Instance.LogOfferConversion(Product.Id, parent, bought);
		}
	}

	/// <summary>
	/// The animation callback carries an id, so completions for other products are ignored.
	/// </summary>
	private void OnShopBundleBuyCompleted(ProductId productId)
	{
		if (productId != Product.Id)
		{
			return;
		}
		ShopBundleBuyCompleted();
	}

	bool BuyButtonPreHandler(ButtonBuyProduct button)
	{
		CloseBalloons();
		return true;
	}

	void OnButtonBackgroundClicked()
	{
		CloseBalloons();
	}

	public void CloseBalloons()
	{
		foreach (var abilityButton in currentAbilityButtons)
		{
			abilityButton.CloseBalloonInfoMessage();
		}
	}

	/// <summary>
	/// Collects OfferMenuElement components from all children, inactive ones included, into the
	/// array used by SerializeSave and SerializeLoad.
	/// </summary>
	public void SearchElements()
	{
		elements = GetComponentsInChildren<OfferMenuElement>(true);
	}
	
	public void SerializeSave(Content content)
	{
		foreach (OfferMenuElement element in elements)
		{
			element.SerializeSave((OfferMenu.Content)content);
		}
	}

	public void SerializeLoad(Content content)
	{
		foreach (OfferMenuElement element in elements)
		{
			element.SerializeLoad((OfferMenu.Content)content);
		}

		// None has no background, so the sprite is cleared and the image is sized to zero.
		if (content == Content.None)
		{
			bgImage.sprite = null;
			bgImage.rectTransform.sizeDelta = Vector2.zero;
		}
		else
		{
			bgImage.SetSprite(bgHolder.GetSprite(content.ToString()));
		}
	}
}
