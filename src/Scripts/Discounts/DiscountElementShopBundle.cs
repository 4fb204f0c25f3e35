/*
 * Puts one shop bundle on sale as a discount element. It is filled either from a config element
 * row or from a saved string, and resolving it activates that bundle in the Shop. Its availability
 * hides bundles already bought, or whose content was already bought. It also splits the two random
 * bundle categories by whether the Prem currency is invisible.
 */
using System;
using System.Collections.Generic;
using static Discount;
using UnityEngine;

public class DiscountElementShopBundle : IElement
{
	public ElementType DiscountType
	{
		get { return ElementType.ShopBundle; }
	}

	public int DiscountValue { get; private set; }

	public int Weight { get; private set; }

	public int Tier { get; private set; }

	public Shop.ShopBundleType Bundle { get; private set; }

	public bool IsAvailable
	{
		get
		{
			// Bought bundles, and bundles whose content was already bought, are never offered
			// again, whatever their category.
			if (Shop.Instance.IsShopBundleBought(Bundle) || Shop.Instance.IsSameContentBundleBought(Bundle))
			{
				return false;
			}

			var category = Shop.GetShopBundleCategory(Bundle);
			// Random Prem bundles pass only while Prem is visible, and random coins bundles only
			// while it is invisible, so at any moment just one of the two kinds passes.
			if (category == Shop.ShopBundleCategory.RandomPremBundle)
			{
				return !MoneyManager.Instance.IsCurrencyInvisible(InGameCurrencies.Prem);
			}
			if (category == Shop.ShopBundleCategory.RandomCoinsBundle)
			{
				return MoneyManager.Instance.IsCurrencyInvisible(InGameCurrencies.Prem);
			}

			return true;
		}
	}

	/// <summary>
	/// Returns false, leaving the properties at their defaults, when packName is not a
	/// ShopBundleType name; the loader then drops the element. Discount and weight come from the
	/// element row, and the tier comes from its parent discount row.
	/// </summary>
	public bool ParseFromConfig(Dictionary<string, object> dict, int essenceId, int elementId)
	{
		var bundleName = DiscountsConfigLoader.GetEssenceValue(dict, essenceId, elementId, "packName");
		Shop.ShopBundleType bundle;
		if (!Enum.TryParse(bundleName, out bundle))
		{
			Debug.LogWarning("DiscountElementShopBundle.ParseFromConfig: unknown bundle " + bundleName);
			return false;
		}

		Bundle = bundle;
		DiscountValue = Convert.ToInt32(DiscountsConfigLoader.GetEssenceValue(dict, essenceId, elementId, "discount"));
		Weight = Convert.ToInt32(DiscountsConfigLoader.GetEssenceValue(dict, essenceId, elementId, "weight"));
		Tier = DiscountsConfigLoader.GetEssenceTier(dict, essenceId);
		return true;
	}

	public void Load(string content, int discount)
	{
		// Inverse of Serialize. Enum.Parse throws on an unknown name, while the config path logs
		// and returns false instead. Weight and Tier stay 0 after a load.
		Bundle = (Shop.ShopBundleType)Enum.Parse(typeof(Shop.ShopBundleType), content);
		DiscountValue = discount;
	}

	public string Serialize()
	{
		return Bundle.ToString();
	}

	public void Resolve()
	{
		Shop.Instance.ActivateBundle(Bundle);
	}

	public override string ToString()
	{
		return DiscountType + " Bundle: " + Bundle;
	}
}
