/*
 * Fills the specops bundle labels with localized text on every enable, after the base class's
 * OnEnable. The two automatic-upgrade labels show the same string.
 */
using UnityEngine;
 
public class APshopContent_specopsShopBundle : AssistantPackShopContent
{
	[SerializeField]
	private TextV2 topTitle;

	[SerializeField]
	private TextV2 labelTitle;

	[SerializeField]
	private TextV2 labelDescription;

    [SerializeField]
    private TextV2 labelAutomaticUpgradeTop;

    [SerializeField]
    private TextV2 labelAutomaticUpgradeBottom;

    [SerializeField]
    private TextV2 labelExclusiveUnit;

    [SerializeField]
    private TextV2 labelBusSkin;

	public APshopContent_specopsShopBundle()
	{
	}
 
	protected override void OnEnable()
	{
        base.OnEnable();
        
        topTitle.text = LocalizationManager.Instance.Get("gui.menu.shop.content.specopsBundle.topTitle");
        labelTitle.text = LocalizationManager.Instance.Get("gui.menu.shop.content.specopsBundle.title");
        labelDescription.text = LocalizationManager.Instance.Get("gui.menu.shop.content.specopsBundle.description");
        // The top and bottom upgrade labels both read the autoUpgrade key, so a change to that
        // entry shows in both places.
        labelAutomaticUpgradeTop.text = LocalizationManager.Instance.Get("gui.menu.shop.content.specopsBundle.autoUpgrade");
        labelAutomaticUpgradeBottom.text = LocalizationManager.Instance.Get("gui.menu.shop.content.specopsBundle.autoUpgrade");
        labelExclusiveUnit.text = LocalizationManager.Instance.Get("gui.menu.shop.content.specopsBundle.unitText");
        labelBusSkin.text = LocalizationManager.Instance.Get("gui.menu.shop.content.specopsBundle.skinText");
	}
}
