/*
 * Fills a popup from a flat deck array: index 0 is the player level, followed by pairs of unit
 * type and unit level. Awake sets the localised title and closes the menu on a fullscreen click.
 * Init places the arrow and shows one image and level text per pair, hiding the spare slots.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup with a leaderboard player's battle deck: [player level, unit type, unit level, unit type, unit level, ...].
/// </summary>
public class BattleDeckMenu : CommonMenu
{
	[SerializeField]
	private RectTransform arrow;

	[SerializeField]
	private TextV2 titleText;

	[SerializeField]
	private TextV2 playerLevelText;

	[SerializeField]
	private SpriteHolder spriteHolderUnits;

	[SerializeField]
	private List<Image> unitImages;

	[SerializeField]
	private List<TextV2> unitLevelTexts;

	protected override void Awake()
	{
		base.Awake();
		titleText.text = LocalizationManager.Instance.Get("gui.menu.battleDeck.title");
		FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
	}

	public void Init(int[] battleDeck, Vector3 arrowPosition)
	{
		arrow.localPosition = arrowPosition;
		playerLevelText.text = battleDeck[0].ToString();
		// A length of 7 gives three units. An even length drops its last value, so 6 gives two
		// units, and a length of 1 gives none.
		int unitsCount = (battleDeck.Length - 1) / 2;
		// unitLevelTexts needs at least as many entries as unitImages. A deck with more units than
		// slots shows only the first ones.
		for (int i = 0; i < unitImages.Count; i++)
		{
			bool hasUnit = i < unitsCount;
			unitImages[i].gameObject.SetActive(hasUnit);
			unitLevelTexts[i].gameObject.SetActive(hasUnit);
			if (hasUnit)
			{
				var unitType = (CreatureTemplate.CreatureType)battleDeck[1 + i * 2];
				unitImages[i].sprite = spriteHolderUnits.GetSprite(unitType.ToString());
				unitImages[i].SetNativeSize();
				unitLevelTexts[i].text = battleDeck[2 + i * 2].ToString();
			}
		}
	}
}
