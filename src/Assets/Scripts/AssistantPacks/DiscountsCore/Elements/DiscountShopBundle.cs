/*
 * A discount element that wraps a shop bundle. Config supplies the bundle name, discount and
 * weight, while Load restores only the bundle and discount. IsAvailable hides bundles already
 * bought and gates the two random-currency categories on whether premium currency is invisible.
 * Resolve hands the bundle to the shop for activation.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
 
public class DiscountShopBundle : Discount.IElement
{
    public DiscountShopBundle()
    {
    }
 
    public int DiscountValue { get; private set; }
 
    public int Weight { get; private set; }
 
    public Shop.ShopBundleType Bundle { get; private set; }
 
    public bool IsAvailable
    {
        get
        {
            // A bought bundle is never offered again, whatever its category.
            if (Shop.Instance.IsShopBundleBought(Bundle))
            {
                return false;
            }

            // Whether prem is invisible decides which random bundle can be offered. When prem is
            // visible, prem bundles qualify and coins bundles do not, and the reverse when it is
            // invisible. Any other category is always available.
            var category = Shop.GetShopBundleCategory(Bundle);
            if (category == Shop.ShopBundleCategory.RandomPremBundle)
            {
                return !MoneyManager.Instance.IsCurrencyInvisible(InGameCurrencies.Prem);
            }
            else if (category == Shop.ShopBundleCategory.RandomCoinsBundle)
            {
                return MoneyManager.Instance.IsCurrencyInvisible(InGameCurrencies.Prem);
            }

            return true;
        }
    }
 
    public Discount.ElementType DiscountType
    {
        get
        {
            return Discount.ElementType.ShopBundle;
        }
    }
    
    public bool ParseFromConfig(Dictionary<string, object> dict, int essenceId, int elementId)
    {
        var bundleName = DiscountsConfigLoader.GetEssenceValue(dict, essenceId, elementId, "packName");
        var discountValueString = DiscountsConfigLoader.GetEssenceValue(dict, essenceId, elementId, "discount");
        var weightString = DiscountsConfigLoader.GetEssenceValue(dict, essenceId, elementId, "weight");

        Shop.ShopBundleType bundle;
        // An unknown pack name logs a warning and returns false, leaving the element's properties
        // unchanged. Bad numbers are not caught here, because Convert.ToInt32 runs after this
        // block.
        try
        {
            bundle = (Shop.ShopBundleType)Enum.Parse(typeof(Shop.ShopBundleType), bundleName);
        }
        catch (ArgumentException ex)
        {
            Debug.LogWarning("DiscountShopBundle.ParseFromConfig: " + ex);
            return false;
        }

        var discount = Convert.ToInt32(discountValueString);
        var weight = Convert.ToInt32(weightString);

        // Properties are assigned only after every value has parsed, so a throw partway through
        // leaves the old values in place.
        Bundle        = bundle;
        DiscountValue = discount;
        Weight        = weight;
        return true;
    }
    
    public void Resolve()
    {
        Shop.Instance.ActivateBundle(Bundle);
    }
    
    public void Load(string content, int discount)
    {
        // Unlike ParseFromConfig, an unknown bundle name here throws instead of returning false.
        var bundle = (Shop.ShopBundleType)Enum.Parse(typeof(Shop.ShopBundleType), content);
        Load(bundle, discount);
    }

    public void Load(Shop.ShopBundleType bundle, int discount)
    {
        Bundle = bundle;
        DiscountValue = discount;
        Weight = 0;
    }
    
    public string Serialize()
    {
        return Bundle.ToString();
    }

    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append(DiscountType);
        builder.Append(" Bundle: ");
        builder.Append(Bundle.ToString());
        return builder.ToString();
    }
}
