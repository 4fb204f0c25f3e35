using System;
using UnityEngine;
using UnityEngine.UI;

public class ShopMenuSection : MonoBehaviour
{
	[SerializeField]
	private LayoutGroup groupPanels;

	[SerializeField]
	private TextV2 topTitle;

	[SerializeField]
	private Image imageDividerTable;

	public LayoutGroup GroupPanels
	{
		get
		{
			return groupPanels;
		}
	}

	public void Init(SectionType sectionType)
	{
		string text;
		switch (sectionType)
		{
		case SectionType.Boxes:
			text = "shop.section.title.Cases";
			imageDividerTable.gameObject.SetActive(true);
			break;
		case SectionType.Gold:
			text = "gui.menu.shop.goldPanelTitle";
			imageDividerTable.gameObject.SetActive(false);
			GetComponent<LayoutElement>().preferredHeight -= 23f;
			break;
		default:
			throw new Exception();
		}
		topTitle.text = LocalizationManager.Instance.Get(text);
	}

	public enum SectionType
	{
		Boxes,
		Gold
	}
}
