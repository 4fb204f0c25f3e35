/*
 * Fills the circus bundle labels with localized text on every enable, after the base class's
 * OnEnable.
 */
using UnityEngine;
 
public class APshopContent_circusShopBundle : AssistantPackShopContent
{
	[SerializeField]
	private TextV2 topTitle;
	[SerializeField]
	private TextV2 labelTitle;
	[SerializeField]
	private TextV2 labelDescription;
    [SerializeField]
    private TextV2 labelUnits;
    [SerializeField]
    private TextV2 labelSkin;

	public APshopContent_circusShopBundle()
	{
	}

	protected override void OnEnable()
	{
        base.OnEnable();

        // The text is re-read on each enable, so the labels show whatever LocalizationManager
        // returns at that time.
        topTitle.text = LocalizationManager.Instance.Get("gui.menu.shop.content.circusBundle.topTitle");
		labelTitle.text = LocalizationManager.Instance.Get("gui.menu.shop.content.circusBundle.title");
		labelDescription.text = LocalizationManager.Instance.Get("gui.menu.shop.content.circusBundle.description");
        labelUnits.text = LocalizationManager.Instance.Get("gui.menu.shop.content.circusBundle.unitsWord");
        labelSkin.text = LocalizationManager.Instance.Get("gui.menu.shop.content.circusBundle.skinText");
    }
}
