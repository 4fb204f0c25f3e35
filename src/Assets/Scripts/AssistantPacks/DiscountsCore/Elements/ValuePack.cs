/*
 * A discount element for the value pack that is always available. Its config parsing reads the
 * same keys as DiscountShopBundle and logs the same warning text. Resolve activates the shop's
 * value pack without passing Pack, which is the value that Serialize writes and Load reads back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ValuePack : Discount.IElement
{
    public const Shop.ShopBundleType Null = Shop.ShopBundleType.None;

    public ValuePack()
    {
    }
 
    public Discount.ElementType DiscountType
    {
        get
        {
            return Discount.ElementType.ValuePack;
        }
    }

    public Shop.ShopBundleType Pack { get; private set; }

    public int Weight { get; private set; }

    public int DiscountValue { get; private set; }

    public bool IsAvailable
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// The given discount becomes DiscountValue and the weight is 0. Enum.Parse throws on an
    /// unknown pack name.
    /// </summary>
    public void Load(string content, int visualDiscount)
    {
        Weight = 0;
        DiscountValue = visualDiscount;
        Pack = (Shop.ShopBundleType)Enum.Parse(typeof(Shop.ShopBundleType), content);
    }
    
    public bool ParseFromConfig(Dictionary<string, object> dict, int essenceId, int elementId)
    {
        var bundleName = DiscountsConfigLoader.GetEssenceValue(dict, essenceId, elementId, "packName");
        var discountValueString = DiscountsConfigLoader.GetEssenceValue(dict, essenceId, elementId, "discount");
        var weightString = DiscountsConfigLoader.GetEssenceValue(dict, essenceId, elementId, "weight");

        Shop.ShopBundleType bundle;
        // An unknown pack name returns false with a warning. Convert.ToInt32 failures below are
        // not caught.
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

        Pack          = bundle;
        DiscountValue = discount;
        Weight        = weight;
        return true;
    }

    public void Resolve()
    {
        Shop.Instance.ActivateValuePack();
    }

    public string Serialize()
    {
        return Pack.ToString();
    }
}
