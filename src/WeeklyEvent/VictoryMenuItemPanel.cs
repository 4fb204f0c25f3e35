/*
 * Small item cell on the victory screen: one of four Init overloads sets the icon and count,
 * pressing the cell opens a shared put-item panel above it, and releasing hides that panel again.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class VictoryMenuItemPanel : MonoBehaviour
{
	[SerializeField, FormerlySerializedAs("_imageItem")]
	private Image imageItem;

	[SerializeField, FormerlySerializedAs("_textCount")]
	private TextV2 textCount;

	[SerializeField]
	private PressableButton buttonToPress;

	[SerializeField]
	private Sprite iconCase;

	[SerializeField]
	private float putItemMenuMarginBottom;

	private PutItemPanelOne putItemPanel;

	private CollectableItem colItem;

	private int itemCount;

	private void Start()
	{
		this.buttonToPress.Pressed += this.OnPress;
		this.buttonToPress.Released += this.OnRelease;
	}

	/// <summary>
	/// Only this overload supplies the popup panel and the item; the other overloads keep whatever
	/// panel and item an earlier Init stored.
	/// </summary>
	public void Init(SpriteHolder spriteHolderItems, PutItemPanelOne putItemMenu, CollectableItem item, int count)
	{
		this.CommonInit(putItemMenu, count);
		this.colItem = item;
		this.imageItem.sprite = spriteHolderItems.GetSprite(item.Id);
	}

	public void Init(SpriteHolder spriteHolderItems, string packName, int count)
	{
		this.CommonInit(this.putItemPanel, count);
		this.imageItem.sprite = this.iconCase;
		// Sizes the icon to the case sprite's native pixel size and lowers it by half that height;
		// the shift is relative, so it adds up on each call.
		RectTransform component = this.imageItem.transform as RectTransform;
		component.sizeDelta = new Vector2(this.iconCase.rect.width, this.iconCase.rect.height);
		component.localPosition -= new Vector3(0f, this.iconCase.rect.height / 2f, 0f);
	}

	public void Init(SpriteHolder spriteHolderCarParts, CarPartId carPart, int count)
	{
		this.CommonInit(this.putItemPanel, count);
		this.imageItem.sprite = spriteHolderCarParts.GetSprite(carPart.ToString());
	}

	public void Init(SpriteHolder spriteHolderPaints, PaintManager.Paint paint)
	{
		this.CommonInit(this.putItemPanel, 1);
		this.imageItem.sprite = spriteHolderPaints.GetSprite(PaintManager.SpriteName(paint));
	}

	private void CommonInit(PutItemPanelOne putItemPanel, int count)
	{
		this.putItemPanel = putItemPanel;
		this.itemCount = count;
		// The count label shows only for more than one item, e.g. a count of 1 hides it and 3
		// shows "3".
		this.textCount.gameObject.SetActive(count > 1);
		this.textCount.text = count.ToString();
	}

	private void OnPress()
	{
		// Without a popup panel, pressing and releasing do nothing.
		if (this.putItemPanel == null)
		{
			return;
		}
		this.putItemPanel.gameObject.SetActive(true);
		RectTransform rectTransform = base.transform as RectTransform;
		// Places the popup at the cell's position plus half its width, raised by the configured
		// bottom margin, keeping the cell's z.
		float x = rectTransform.position.x + rectTransform.rect.width / 2f;
		float y = rectTransform.position.y + this.putItemMenuMarginBottom;
		Vector3 position = new Vector3(x, y, rectTransform.position.z);
		this.putItemPanel.ShowPanel(this.colItem, this.itemCount, position);
	}

	private void OnRelease()
	{
		if (this.putItemPanel == null)
		{
			return;
		}
		this.putItemPanel.HidePanel();
	}
}
