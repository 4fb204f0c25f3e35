/*
 * Saves and restores this element's RectTransform layout separately for each OfferMenu.Content
 * value, so one shared menu hierarchy can take a different arrangement per offer. The
 * serializeData array is indexed by the integer value of the content. SerializeSave fills one slot
 * and keeps the others. SerializeLoad reads the slot for the requested content, hiding the element
 * when the slot holds no layout, otherwise showing it and copying the layout back. Save and load
 * must use the same content value, because load checks the stored Content against the requested
 * one.
 */
using System;
using UnityEngine;

public class OfferMenuElement : MonoBehaviour
{
	/// <summary>
	/// Indexed by (int)OfferMenu.Content; a null slot means the element is hidden for that content.
	/// </summary>
	[SerializeField]
	private SerializeData[] serializeData = new SerializeData[0];


	[Serializable]
	private class SerializeData
	{
		[SerializeField]
		private OfferMenu.Content content;
		[SerializeField]
		private Vector2 anchoredPosition;
		[SerializeField]
		private Vector2 anchorMin;
		[SerializeField]
		private Vector2 anchorMax;
		[SerializeField]
		private Vector2 sizeDelta;
		[SerializeField]
		private Vector2 pivot;

		public OfferMenu.Content Content
		{
			get
			{
				return content;
			}
			set
			{
				content = value;
			}
		}

		public Vector2 AnchoredPosition
		{
			get
			{
				return anchoredPosition;
			}
			set
			{
				anchoredPosition = value;
			}
		}

		public Vector2 AnchorMin
		{
			get {
				return anchorMin;
			}
			set {
				anchorMin = value;
			}
		}

		public Vector2 AnchorMax
		{
			get {
				return anchorMax;
			}
			set {
				anchorMax = value;
			}
		}

		public Vector2 SizeDelta
		{
			get {
				return sizeDelta;
			}
			set {
				sizeDelta = value;
			}
		}

		public Vector2 Pivot
		{
			get {
				return pivot;
			}
			set {
				pivot = value;
			}
		}
	}

	public void SerializeSave(OfferMenu.Content content)
	{
		RectTransform rt = transform as RectTransform;

		// An element that is inactive when saved stores null, which SerializeLoad later treats as
		// hide for this content.
		SerializeData data = null;
		if (this.gameObject.activeSelf)
		{
			data = new SerializeData();
			data.Content = content;
			data.AnchoredPosition = rt.anchoredPosition;
			data.AnchorMin = rt.anchorMin;
			data.AnchorMax = rt.anchorMax;
			data.SizeDelta = rt.sizeDelta;
			data.Pivot = rt.pivot;
		}


		int contentIndex = (int)content;

		// The array is rebuilt at the enum's size on each save, so a shorter old array grows and
		// every slot except the saved one is copied over; with seven enum values the new array
		// always has seven slots.
		var newData = new SerializeData[
			Enum.GetValues(typeof(OfferMenu.Content)).Length];

		for (int i = 0; i < newData.Length; ++i)
		{
			if (i == contentIndex)
			{
				newData[i] = data;
			}
			else
			{
				if (i < serializeData.Length)
				{
					newData[i] = serializeData[i];
				}
				else
				{
					newData[i] = null;
				}
			}
		}

		serializeData = newData;
	}

	public void SerializeLoad(OfferMenu.Content content)
	{
		int contentIndex = (int)content;
		bool needDisable = false;
		// Any of three cases hides the element: no slot at this index, a null slot, or a slot
		// stored with Content None; loading None always hides it, since slot 0 can only be saved
		// with Content None.
		if (serializeData.Length <= contentIndex)
		{
			needDisable = true;
		}
		else if (serializeData[contentIndex] == null)
		{
			needDisable = true;
		}
		else if (serializeData[contentIndex].Content == OfferMenu.Content.None)
		{
			needDisable = true;
		}

		if (needDisable)
		{
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(true);

		RectTransform rt = transform as RectTransform;

		var data = serializeData[contentIndex];
		// The slot index and the stored Content must agree; a mismatch throws instead of applying
		// another content's layout.
		if(data.Content != content)
		{
			throw new Exception("OfferMenuElement: Serialized content type missmatch. " + 
				"Require: " + content + "; Serialized: " + data.Content);
		}

		// Restores the same five properties that SerializeSave captured.
		rt.anchoredPosition = data.AnchoredPosition;
		rt.anchorMin = data.AnchorMin;
		rt.anchorMax = data.AnchorMax;

		rt.sizeDelta = data.SizeDelta;
		rt.pivot = data.Pivot;
	}
}
