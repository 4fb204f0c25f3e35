/*
 * Locks offers while the shop's active bundle is a random-coins bundle. The category is cached and
 * refreshed on each bundle check, which then signals the subscribed offers.
 */
using System.Collections.Generic;

public class OfferUnlockerNoCoinsBundle : OfferUnlocker
{
    private bool wasShopBundle;

    public OfferUnlockerNoCoinsBundle()
    {
        wasShopBundle = Shop.GetShopBundleCategory(Shop.Instance.ActiveShopBundle) == Shop.ShopBundleCategory.RandomCoinsBundle;
        Shop.Instance.ActiveShopBundleChecked += OnActiveShopBundleChecked;
    }

    private void OnActiveShopBundleChecked()
    {
        wasShopBundle = Shop.GetShopBundleCategory(Shop.Instance.ActiveShopBundle) == Shop.ShopBundleCategory.RandomCoinsBundle;
        HaveChanges();
    }

    public override bool IsOfferUnlocked(Offer offer)
    {
        return !wasShopBundle;
    }

    public override void LoadCustomOfferData(CommonReader reader, Dictionary<string, object> config, int id, Dictionary<OfferUnlocker, object> data)
    {
        // This rule takes no parameters, but an entry is still added so that CustomData lookups
        // for this key exist.
        data.Add(this, null);
    }
}
