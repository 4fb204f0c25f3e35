/*
 * Fills the starter pack labels with localized text on every enable, after the base class's
 * OnEnable. The two automatic-upgrade labels share one key.
 */
using UnityEngine;
 
public class APshopContent_starterPack : AssistantPackShopContent
{
    [SerializeField]
	private TextV2 topTitle;
    [SerializeField]
    private TextV2 title;
    [SerializeField]
    private TextV2 skinLabel;
    [SerializeField]
    private TextV2 unitLabel;
    [SerializeField]
    private TextV2 saleLabel;
    [SerializeField]
    private TextV2 automaticUpgradeLabelTop;
    [SerializeField]
    private TextV2 automaticUpgradeLabelBottom;

	public APshopContent_starterPack()
	{
	}
 
	protected override void OnEnable()
	{
        base.OnEnable();

        this.topTitle.text = LocalizationManager.Instance.Get("gui.menu.shop.content.starterPack.topTitle");
        this.title.text = LocalizationManager.Instance.Get("gui.menu.shop.content.starterPack.title");
        this.skinLabel.text = LocalizationManager.Instance.Get("gui.menu.shop.content.starterPack.skinText");
        this.unitLabel.text = LocalizationManager.Instance.Get("gui.menu.shop.content.starterPack.unitText");
        this.saleLabel.text = LocalizationManager.Instance.Get("gui.menu.shop.content.starterPack.saleLabel");
        // Top and bottom upgrade labels read the same autoUpgrade key, so they always show
        // identical text.
        this.automaticUpgradeLabelTop.text = LocalizationManager.Instance.Get("gui.menu.shop.content.starterPack.autoUpgrade");
        this.automaticUpgradeLabelBottom.text = LocalizationManager.Instance.Get("gui.menu.shop.content.starterPack.autoUpgrade");
    }
}
