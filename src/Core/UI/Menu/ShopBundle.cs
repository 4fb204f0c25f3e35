// The shop bundle value that means no bundle is active.
public static class ShopBundle
{
    public const Shop.ShopBundleType Null = Shop.ShopBundleType.None;
}
