/*
 * Fills the heist bundle labels with localized text on every enable, after the base class's
 * OnEnable.
 */
using UnityEngine;
 
public class APshopContent_heistShopBundle : AssistantPackShopContent
{
	[SerializeField]
	private TextV2 topTitle;
	[SerializeField]
	private TextV2 labelTitle;
	[SerializeField]
	private TextV2 labelDescription;
    [SerializeField]
    private TextV2 labelExclusiveUnit;
    [SerializeField]
    private TextV2 labelBusSkin;

	public APshopContent_heistShopBundle()
	{
	}
 
	protected override void OnEnable()
	{
        base.OnEnable();

        // Each label has its own heistBundle key, re-read from LocalizationManager every time the
        // content is enabled.
        topTitle.text = LocalizationManager.Instance.Get("gui.menu.shop.content.heistBundle.topTitle");
        labelTitle.text = LocalizationManager.Instance.Get("gui.menu.shop.content.heistBundle.title");
        labelDescription.text = LocalizationManager.Instance.Get("gui.menu.shop.content.heistBundle.description");
        labelExclusiveUnit.text = LocalizationManager.Instance.Get("gui.menu.shop.content.heistBundle.unitText");
        labelBusSkin.text = LocalizationManager.Instance.Get("gui.menu.shop.content.heistBundle.skinText");
    }
}
