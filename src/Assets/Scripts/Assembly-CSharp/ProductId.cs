/*
 * Identifies a shop product by category and short id, giving value equality, hashing and a text
 * form from both parts.
 */
using System;

// A product of the shop: its category and its id within the category.
public struct ProductId : IEquatable<ProductId>
{
    public enum ProductCategory
    {
        None,
        Deals,
        OneShopBox,
        CoinPack,
        PremPack,
        Tickets,
        UnitBundle,
        ValuePack,
    }

    /// <summary>
    /// Equal to any id built from UnitBundle and "StarterSale".
    /// </summary>
    public static readonly ProductId StarterSale = new ProductId(ProductCategory.UnitBundle, "StarterSale");

    public ProductId(ProductCategory category, string shortId)
    {
        Category = category;
        ShortId = shortId;
    }

    public ProductCategory Category { get; private set; }

    public string ShortId { get; private set; }

    public static bool operator ==(ProductId a, ProductId b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(ProductId a, ProductId b)
    {
        return !a.Equals(b);
    }

    public bool Equals(ProductId other)
    {
        // Strings compare by value, and two null ShortIds in one category count as equal.
        return Category == other.Category && ShortId == other.ShortId;
    }

    public override bool Equals(object obj)
    {
        return obj is ProductId && Equals((ProductId)obj);
    }

    public override int GetHashCode()
    {
        // A null ShortId hashes as 0; e.g. CoinPack (3) gives 1191 XOR the id's hash.
        return ((int)Category * 397) ^ (ShortId != null ? ShortId.GetHashCode() : 0);
    }

    public override string ToString()
    {
        // e.g. CoinPack with "Small" gives "CoinPack_Small".
        return Category + "_" + ShortId;
    }
}
