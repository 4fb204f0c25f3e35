/*
 * Fills the SWAT bundle labels with localized text on every enable, after the base class's
 * OnEnable.
 */
using UnityEngine;
 
public class APshopContent_swatShopBundle : AssistantPackShopContent
{
	[SerializeField]
	private TextV2 topTitle;

	[SerializeField]
	private TextV2 labelTitle;

	[SerializeField]
	private TextV2 labelDescription;

    [SerializeField]
    private TextV2 labelUnits;

	public APshopContent_swatShopBundle()
	{
	}

	protected override void OnEnable()
	{
        base.OnEnable();

        topTitle.text = LocalizationManager.Instance.Get("gui.menu.shop.content.swatBundle.topTitle");
		labelTitle.text = LocalizationManager.Instance.Get("gui.menu.shop.content.swatBundle.title");
		labelDescription.text = LocalizationManager.Instance.Get("gui.menu.shop.content.swatBundle.description");
        labelUnits.text = LocalizationManager.Instance.Get("gui.menu.shop.content.swatBundle.unitsWord");
    }
}
