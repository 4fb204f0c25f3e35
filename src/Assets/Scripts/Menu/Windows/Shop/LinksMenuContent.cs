/*
 * Holds the references of the shared links-menu layout and exposes them to LinksMenu and its
 * subclasses. Only Caption and GiverImage can be set, and Caption writes straight into the caption
 * text.
 */
using UnityEngine;
using UnityEngine.UI;

public class LinksMenuContent : MonoBehaviour
{
	[SerializeField] private TextV2 caption;
	[SerializeField] private LinksMenuPanel panelPrefab;
	[SerializeField] private VerticalLayoutGroup panelsHolder;
	[SerializeField] private Button buttonClose;
	[SerializeField] private CanvasGroup canvasGroup;
	[SerializeField] private Image giverImage;
	/// <summary>
	/// CurrenciesMenu sets RectParamsIndex on this changer to 1 in its Awake.
	/// </summary>
	[SerializeField] private RectTransformChanger rectTransformChanger;
	[SerializeField] private RectTransform fuelBarHolder;
	[SerializeField] private VerticalLayoutGroup verticalLayout;

	public Button ButtonClose
	{
		get { return buttonClose; }
	}

	public CanvasGroup CanvasGroup
	{
		get { return canvasGroup; }
	}

	public string Caption
	{
		get { return caption.text; }
		// Sets the shown text directly; LinksMenu passes an already localized string.
		set { caption.text = value; }
	}

	public LinksMenuPanel PanelPrefab
	{
		get { return panelPrefab; }
	}

	public VerticalLayoutGroup PanelsHolder
	{
		get { return panelsHolder; }
	}

	public Image GiverImage
	{
		get { return giverImage; }
		set { giverImage = value; }
	}

	public RectTransformChanger RectTransformChanger
	{
		get { return rectTransformChanger; }
	}

	public RectTransform FuelBarHolder
	{
		get { return fuelBarHolder; }
	}

	public VerticalLayoutGroup VerticalLayout
	{
		get { return verticalLayout; }
	}
}
