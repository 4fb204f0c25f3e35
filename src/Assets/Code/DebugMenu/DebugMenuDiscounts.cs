/*
 * Debug screen for the shop-bundle discount service. It builds one panel per tier, holding a tile
 * for each bundle element of the conversion and cost-tier sequences, and colours the tiles by
 * status. It also shows the discount clock, the time left and the cooldown, and can push the debug
 * clock forward. While the screen exists, IsDebugDiscounts is set in the local save, and OnDestroy
 * clears it. Service Changed events and shop bundle purchases trigger a full recolour, and the
 * timer labels are rewritten every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Discount;
using UnityEngine;
using UnityEngine.UI;

public class DebugMenuDiscounts : MonoBehaviour
{
	[SerializeField] private Button close;
	[SerializeField] private ScrollRect scroll;
	[SerializeField] private DebugDiscountsTierPanel panelPrototype;
	[SerializeField] private DebugDiscountsBundle bundlePrototype;
	[SerializeField] private RectTransform prototypesHolder;
	[SerializeField] private RawImage colorCurrent;
	[SerializeField] private RawImage colorVisited;
	[SerializeField] private RawImage colorUnavailable;
	[SerializeField] private RawImage colorCurrentTier;
	[SerializeField] private Text time;
	[SerializeField] private Text timeleft;
	[SerializeField] private Text cooldown;
	[SerializeField] private Button timeleftButton;
	[SerializeField] private Button cooldownButton;
	
	/// <summary>
	/// Tier panels are keyed by element tier. The bundle list keeps every tile that was created, so
	/// Refresh can recolour all of them.
	/// </summary>
	private Dictionary<int, DebugDiscountsTierPanel> panelsInstances = new Dictionary<int, DebugDiscountsTierPanel>();
	private List<DebugDiscountsBundle> bundlesInstances = new List<DebugDiscountsBundle>();

	/// <summary>
	/// Resolved through an `as` cast on each access, so it is null if the registered ShopBundle
	/// service is of another type.
	/// </summary>
	private DiscountShopBundleService Service => DiscountsManager.Instance.Services[ServiceTypes.ShopBundle] as DiscountShopBundleService;
	
	private void Awake()
	{
		close.onClick.AddListener(CloseClick);
		timeleftButton.onClick.AddListener(TimeLeftButtonClick);
		cooldownButton.onClick.AddListener(CooldownButtonClick);

		// DebugDiscountsTime is seeded from the current discount time only when the flag was not
		// already set in the save.
		if (!Settings.Instance.LocalSave.IsDebugDiscounts)
		{
			Settings.Instance.LocalSave.DebugDiscountsTime = DiscountsManager.Instance.Now;
		}
		
		Settings.Instance.LocalSave.IsDebugDiscounts = true;
		// Moving both prototypes under prototypesHolder keeps them outside scroll.content, which
		// CreateTierPanels empties. The prototype panel's own content is cleared so clones start
		// without bundle tiles.
		panelPrototype.transform.SetParent(prototypesHolder, false);
		bundlePrototype.transform.SetParent(prototypesHolder, false);
		panelPrototype.Scroll.content.DestroyChilds();
		CreateTierPanels();
		Refresh();

		Service.Changed += ServiceChanged;
		Shop.Instance.ShopBundleBought += BundleBought;
	}

	private void BundleBought(Shop.ShopBundleType bundle)
	{
		Refresh();
	}

	private void ServiceChanged(IService service)
	{
		Refresh();
	}

	private void CreateTierPanels()
	{
		scroll.content.DestroyChilds();
		panelsInstances.Clear();
		bundlesInstances.Clear();
		
		// Elements of the random conversion sequence get "Convertion" panel titles. Elements of
		// the cost-tier sequence, added afterwards, get "Tier" titles.
		var random = Service.SequenceConvertion as DiscountSequenceRandom;
		foreach (var item in random.Discounts)
		{
			foreach (var element in item.Elements)
			{
				CreateFor(item, element, true);
			}
		}
		var cost = Service.SequenceShopBundles as DiscountSequenceCostTiers;
		foreach (var item in cost.Discounts)
		{
			foreach (var element in item.Elements)
				CreateFor(item, element, false);
		}
	}

	private void Refresh()
	{
		foreach (var panel in panelsInstances.Values)
		{
			// Only the panel whose TierID matches the service's CurrentTier gets the highlight
			// colour. All other panels go back to the prototype's colour.
			panel.Bg.color = panel.TierID == Service.CurrentTier ? 
				colorCurrentTier.color : panelPrototype.Bg.color;
		}

		// Colour priority per tile: unavailable first, then the service's current bundle, then
		// bundles already shown in this iteration, and otherwise the prototype's default colour.
		foreach (var bundle in bundlesInstances)
		{
			if (!bundle.Element.IsAvailable)
			{
				bundle.Bg.color = colorUnavailable.color;
			}
			else
			{
				if (Service.Current != null)
				{
					var x = Service.Current.Element as DiscountElementShopBundle;
					if (x != null && x.Bundle == bundle.Element.Bundle)
					{
						bundle.Bg.color = colorCurrent.color;
						continue;
					}
				}
				
				if (Service.ShowedDiscountsIds_CurrentIteration.Contains(bundle.Item.ID))
				{
					bundle.Bg.color = colorVisited.color;
					continue;
				}
				
				bundle.Bg.color = bundlePrototype.Bg.color;
			}
		}
		
		UpdateTimers();
	}

	private void Update()
	{
		UpdateTimers();
	}

	private void UpdateTimers()
	{
		time.text = "NOW: " + DiscountsManager.Instance.Now.ToString("yyyy dd MMM HH:mm:ss");
		timeleft.text = "TIMELEFT: " + TimeUtils.GetFormatTimerTextHMS(DiscountsManager.Instance.GetTimeLeft(ServiceTypes.ShopBundle));
		var cooldownText = "NULL";
		// The label shows "NULL" when no cooldown date exists, the remaining time while the date
		// is still ahead, and "Complete" once it has passed.
		if (Service.CooldownCompleteDate.HasValue)
		{
			if (DiscountsManager.Instance.Now < Service.CooldownCompleteDate.Value)
			{
				cooldownText = TimeUtils.GetFormatTimerTextHMS(Service.CooldownCompleteDate.Value-DiscountsManager.Instance.Now);
			}
			else
			{
				cooldownText = "Complete";
			}
		}
		cooldown.text = "COOLDOWN: " + cooldownText;
	}

	private void CreateFor(ISequenceItem item, IElement element, bool isConvertion)
	{
		var bundleElement = element as DiscountElementShopBundle;
		if (bundleElement == null)
		{
			Debug.LogWarning("Element is not shop bundle: " + element.DiscountType);
			return;
		}
		DebugDiscountsTierPanel panel = null;
		// Elements from both sequences with the same tier number share one panel. Its title and
		// TierID come from whichever element created it first.
		if (panelsInstances.ContainsKey(element.Tier))
		{
			panel = panelsInstances[element.Tier];
		}
		else
		{
			panel = Instantiate(panelPrototype, scroll.content, false);
			panel.name = "Tier_" + element.Tier;
			panelsInstances[element.Tier] = panel;
		
			// TierID is taken from the sequence item's tier, whereas the dictionary key is the
			// element's tier.
			panel.TierID = item.Tier;
			panel.Title.text = string.Format(isConvertion ? "Convertion [{0}]" : "Tier [{0}]", element.Tier);
		}

		var bundle = Instantiate(bundlePrototype, panel.Scroll.content, false);
		bundle.name = "Bundle_" + item.ID;
		bundle.Title.text = bundleElement.Bundle.ToString();
		bundle.Element = bundleElement;
		bundle.Item = item;
		bundle.Clicked += OnBundleClicked;
		
		bundlesInstances.Add(bundle);
	}

	private void OnBundleClicked(DebugDiscountsBundle sender)
	{
		// Reverse lookup of the product id whose value is this bundle. If no entry matches,
		// FirstOrDefault yields a default pair, and its default key is sent to RequestPayment.
		var pid = Billing.InAppShopBundle.BundlesProductIds.FirstOrDefault(c => c.Value == sender.Element.Bundle).Key;
		Billing.StoreService.Instance.RequestPayment(pid);
	}

	private void CooldownButtonClick()
	{
		// Does nothing when there is no cooldown or it has already elapsed.
		if (!Service.CooldownCompleteDate.HasValue ||
		    DiscountsManager.Instance.Now >= Service.CooldownCompleteDate.Value)
		{
			return;
		}
		
		// Advances the debug time by the remaining cooldown plus one tick, to land just past the
		// completion date. For example, 10 minutes left gives an advance of 10 minutes and 1 tick.
		// The discounts are then reprocessed.
		var tp = Service.CooldownCompleteDate.Value - DiscountsManager.Instance.Now + TimeSpan.FromTicks(1);
		Settings.Instance.LocalSave.DebugDiscountsTime += tp;
		DiscountsManager.Instance.ProcessDiscounts(ProcessReasons.MapLoader);
	}
	
	private void TimeLeftButtonClick()
	{
		// Same approach for the active discount: the remaining time plus one tick is added to
		// DebugDiscountsTime before reprocessing.
		var leftd = DiscountsManager.Instance.GetTimeLeft(ServiceTypes.ShopBundle) + TimeSpan.FromTicks(1);
		Settings.Instance.LocalSave.DebugDiscountsTime += leftd;
		DiscountsManager.Instance.ProcessDiscounts(ProcessReasons.MapLoader);
	}

	private void CloseClick()
	{
		Destroy(gameObject);
	}

	private void OnDestroy()
	{
		// Clearing the flag here pairs with setting it in Awake, and the event unsubscriptions
		// mirror the subscriptions made there.
		Settings.Instance.LocalSave.IsDebugDiscounts = false;
		Service.Changed -= ServiceChanged;
		Shop.Instance.ShopBundleBought -= BundleBought;
	}
}
