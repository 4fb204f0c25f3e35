/*
 * Pool for item panels that, before storing a panel shown in currency mode, resets its background
 * and icon background to the common colours.
 */
using UnityEngine.UI;

public class PutItemPanelPool : ObjectPool<PutItemPanel>
{
	public override void ReturnObject(PutItemPanel t)
	{
		if (t.ItemObject.Mode == PutItemPanel.CollectableItemsWrapper.WrapperMode.Currency)
		{
			Image component = t.gameObject.GetComponent<Image>();
			component.color = Colors.PutItemPanelColors[Colors.PutItemPanelColorsEnum.CommonPanelBG];
			t.ItemIconBackground.color = Colors.PutItemPanelColors[Colors.PutItemPanelColorsEnum.CommonIconBG];
		}
		base.ReturnObject(t);
	}
}
