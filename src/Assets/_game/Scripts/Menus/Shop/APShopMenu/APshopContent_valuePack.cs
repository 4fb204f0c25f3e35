/*
 * Shows the value pack offer inside the shop menu. On init it takes the shop's active value pack,
 * starts that bundle's discount timer and picks the section given by the bundle's image value. On
 * refresh it fills the three labels from fixed localization keys. The requested content type never
 * changes which bundle is used.
 */
using UnityEngine;

public class APshopContent_valuePack : AssistantPackShopContent
{
    [SerializeField] private ShopBundleTimer shopBundleTimer;
    [SerializeField] private SectionSelector sectionSelector;

    [SerializeField] private TextV2 topTitle;
    [SerializeField] private TextV2 labelTitle;
    [SerializeField] private TextV2 labelDescription;

    protected override void CustomContentInit(ContentType requireContentType)
    {
        base.CustomContentInit(requireContentType);
        var bundle = GetShopBundleType(requireContentType);
        shopBundleTimer.Init(bundle, false, Discount.ServiceTypes.ValuePack);

        var info = Shop.Instance.GetShopBundleInfo(bundle);
        // The bundle info's Image value is used directly as the section index, so it has to lie
        // within the selector's sections.
        sectionSelector.ActiveSectionIndex = info.Image;
        
    }

    protected override Shop.ShopBundleType GetShopBundleType(ContentType requireContentType)
    {
        return Shop.Instance.ActiveValuePack;
    }

    protected override void CustomContentRefresh()
    {
        base.CustomContentRefresh();
        topTitle.text = LocalizationManager.Instance.Get("gui.menu.shop.content.valuePack.topTitle");
        labelTitle.text = LocalizationManager.Instance.Get("gui.menu.shop.content.valuePack.labelTitle");
        labelDescription.text = LocalizationManager.Instance.Get("gui.menu.shop.content.valuePack.labelDescription");
    }
}
