/*
 * One titled section of the shop. Init sets the title key and divider for the section type. Clear,
 * AddCard and OnLastCardAdded refill its card group, and AnimateHiding and AnimateShowing scale it
 * vertically over 0.3s.
 */
using System;
using DG.Tweening;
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

	[SerializeField]
	private RectTransform contentHolder;

	[SerializeField]
	private RectTransform imageNewTransform;

	private const float AnimationTime = 0.3f;

	public RectTransform ContentHolder
	{
		get
		{
			return contentHolder;
		}
	}

	public RectTransform ImageNewTransform
	{
		get
		{
			return imageNewTransform;
		}
	}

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
			// Each Init call on a Gold section takes another 23 off the preferred height, and a
			// LayoutElement on this object is required.
			GetComponent<LayoutElement>().preferredHeight -= 23f;
			break;
		case SectionType.Deals:
		case SectionType.Prem:
		case SectionType.Tickets:
		case SectionType.Offer:
			// The key comes from the enum name, so Prem gives "shop.section.title.Prem".
			text = "shop.section.title." + sectionType;
			// The divider shows for Deals, Prem and Tickets and is hidden for Offer.
			imageDividerTable.gameObject.SetActive(sectionType != SectionType.Offer);
			break;
		default:
			throw new Exception();
		}
		topTitle.text = LocalizationManager.Instance.Get(text);
	}

	// Removes the cards of the section; count cards come next.
	public void Clear(int count)
	{
		// Destroy is deferred to the end of the frame, so removed cards still count as children
		// until then, including in OnLastCardAdded.
		for (int i = groupPanels.transform.childCount - 1; i >= 0; i--)
		{
			Destroy(groupPanels.transform.GetChild(i).gameObject);
		}
		groupPanels.gameObject.SetActive(count > 0);
	}

	public void AddCard(QuestRewardCard card)
	{
		card.transform.SetParent(groupPanels.transform, false);
	}

	public void OnLastCardAdded()
	{
		// Visibility is decided again from the cards actually attached, not from the count passed
		// to Clear.
		groupPanels.gameObject.SetActive(groupPanels.transform.childCount > 0);
	}

	// Shrinks the section away; collapsing closes the space before it too and leaves both hidden.
	public void AnimateHiding(LayoutElement space, bool collapse, Action onComplete)
	{
		// The height is saved so it can be restored after the collapse tween drives it to zero.
		float spaceHeight = space.preferredHeight;
		Sequence sequence = DOTween.Sequence().Append(transform.DOScale(new Vector3(1f, 0f, 1f), AnimationTime));
		if (collapse)
		{
			sequence.Join(space.DOPreferredSize(new Vector2(space.preferredWidth, 0f), AnimationTime));
		}
		sequence.OnComplete(() =>
		{
			// Without collapse, the section stays active with a Y scale of 0 until AnimateShowing
			// restores it.
			if (collapse)
			{
				gameObject.SetActive(false);
				space.gameObject.SetActive(false);
				transform.localScale = Vector3.one;
				space.preferredHeight = spaceHeight;
			}
			onComplete();
		});
	}

	public void AnimateShowing(Action onComplete)
	{
		transform.DOScale(Vector3.one, AnimationTime).OnComplete(() => onComplete());
	}

	public enum SectionType
	{
		Boxes,
		Gold,
		Deals,
		Prem,
		Tickets,
		Offer
	}
}
