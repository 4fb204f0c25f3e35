/*
 * Awake wires both the OK button and the fullscreen click to RaiseMenuClosed; Init then fills the
 * photo, name and description for one unit type, and can be called again for another.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The photo of a unit met for the first time in battle, as it goes into the zombiepedia.
/// </summary>
public class NewUnitFotoMenu : CommonMenu
{
	[SerializeField]
	private Image unitImage;

	[SerializeField]
	private SpriteHolder spriteHolderUnits;

	[SerializeField]
	private ZombiepediaFotoOffsets fotoOffsets;

	[SerializeField]
	private TextV2 titleText;

	[SerializeField]
	private TextV2 nameText;

	[SerializeField]
	private TextV2 descriptionText;

	[SerializeField]
	private Button buttonOk;

	protected override void Awake()
	{
		base.Awake();
		titleText.text = LocalizationManager.Instance.Get("gui.menu.newUnit.title");
		buttonOk.onClick.AddListener(RaiseMenuClosed);
		FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
	}

	public void Init(CreatureTemplate.CreatureType unitType)
	{
		// The sprite name and both localization keys come from the enum name, e.g.
		// zombiepedia.unit.name. followed by it, so assets and keys must match the enum.
		unitImage.sprite = spriteHolderUnits.GetSprite(unitType.ToString());
		unitImage.SetNativeSize();
		unitImage.rectTransform.anchoredPosition = fotoOffsets.GetOffset(unitType);
		nameText.text = LocalizationManager.Instance.Get("zombiepedia.unit.name." + unitType);
		descriptionText.text = LocalizationManager.Instance.Get("zombiepedia.unit.descr." + unitType);
	}
}
