using System;
using UnityEngine;
using UnityEngine.UI;

// A shop bundle discount in the debug discounts menu; clicking it buys the bundle.
public class DebugDiscountsBundle : MonoBehaviour
{
	[SerializeField] private Button button;
	[SerializeField] private Image bg;
	[SerializeField] private Text title;

	public event Action<DebugDiscountsBundle> Clicked = delegate { };

	public Image Bg { get { return bg; } }

	public Text Title { get { return title; } }

	public DiscountElementShopBundle Element { get; set; }

	public Discount.ISequenceItem Item { get; set; }

	private void Awake()
	{
		button.onClick.AddListener(() => Clicked(this));
	}
}
