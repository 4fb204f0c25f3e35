/*
 * A discount element that points at one unit bought with coins. Config parsing sets the discount
 * and weight but no target, so Resolve picks a random unit from the coin-priced buyable units.
 * Serialize and Load then carry that target as its enum name. IsAvailable and Resolve use the same
 * filter, so Resolve throws only when IsAvailable would be false. After ParseFromConfig, Serialize
 * throws until Resolve or Load sets a target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
 
public class DiscountCoinsUnit : Discount.IElement
{
    private const InGameCurrencies Currency = InGameCurrencies.Coins;
 
    public DiscountCoinsUnit()
    {
    }
 
    public int DiscountValue { get; private set; }
 
    public int Weight { get; private set; }
 
    public CreatureTemplate.CreatureType Target { get; private set; }
 
    private IEnumerable<CreatureTemplate> AvailableTargets
    {
        get
        {
            // This is a lazy query, so each access re-reads UnitsManager and keeps only units
            // whose BuyCondition currency is Coins.
            return UnitsManager.Instance.UnitsCanBeBoughtForInGameCurrency.Where(c => UnitsManager.Instance.GetCreature(c.UnitId).BuyCondition.Currency == InGameCurrencies.Coins);
        }
    }
 
    public bool IsAvailable
    {
        get
        {
            return AvailableTargets.Any();
        }
    }
 
    public Discount.ElementType DiscountType
    {
        get
        {
            return Discount.ElementType.CoinsUnit;
        }
    }
 
    public void Resolve()
    {
        var availableTargets = AvailableTargets.ToList();
        if (availableTargets.Count == 0)
        {
            throw new Exception("Failed to apply DiscountElementCoinsOfferUnit: no available targets");
        }
        // The integer overload of Random.Range excludes its upper bound, so 3 targets give index
        // 0, 1 or 2.
        var index = UnityEngine.Random.Range(0, availableTargets.Count);
        Target = availableTargets[index].UnitId;
    }
    
    /// <summary>
    /// This is an explicit interface implementation, so it can only be called through
    /// Discount.IElement. Convert.ToInt32 throws on a non-numeric discount or weight string.
    /// </summary>
    bool Discount.IElement.ParseFromConfig(Dictionary<string, object> dict, int essenceId, int elementId)
    {
        var discountValueString = DiscountsConfigLoader.GetEssenceValue(dict, essenceId, elementId, "discount");
        var weightString = DiscountsConfigLoader.GetEssenceValue(dict, essenceId, elementId, "weight");

        var discount = Convert.ToInt32(discountValueString);
        var weight   = Convert.ToInt32(weightString);

        DiscountValue = discount;
        Weight        = weight;
        // The target is reset to None here, so a config-parsed element must go through Resolve
        // before Serialize.
        Target        = CreatureTemplate.CreatureType.None;

        return true;
    }
    
    public void Load(string content, int discount)
    {
        DiscountValue = discount;
        Weight        = 0;
        // Enum.Parse throws ArgumentException on a name that is not a CreatureType. Restored
        // elements get weight 0.
        Target        = (CreatureTemplate.CreatureType)Enum.Parse(typeof(CreatureTemplate.CreatureType), content);
    }
    
    public string Serialize()
    {
        if (Target == CreatureTemplate.CreatureType.None)
        {
            throw new Exception("Failed to serialize DiscountElementCoinsOfferUnit. Target is None.");
        }
        return Target.ToString();
    }

    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append(DiscountType);
        builder.Append(" Target: ");
        builder.Append(Target.ToString());
        return builder.ToString();
    }
}
