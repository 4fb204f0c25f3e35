/*
 * One row of the language list. Init shows a language's localized name, its flag and whether it is
 * highlighted, and a click reports the panel itself so the listener can read its LanguageCode.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LanguageSelectPanel : MonoBehaviour
{
	[SerializeField] private Button button;
	[SerializeField] private TextV2 languageText;
	[SerializeField] private Image flag;
	[SerializeField] private SpriteHolder flagsSpriteHolder;
	[SerializeField] private Image highlight;

	public event Action<LanguageSelectPanel> PanelClicked = delegate { };

	public LocalizationManager.LanguageCode LanguageCode { get; private set; }

	private void Awake()
	{
		button.onClick.AddListener(() => PanelClicked(this));
	}

	public void Init(LocalizationManager.LanguageCode languageCode, bool isHighlighted)
	{
		LanguageCode = languageCode;
		// The key ends with the enum member's name as ToString gives it.
		languageText.text = LocalizationManager.Instance.Get("gui.menu.language." + languageCode);
		flag.sprite = flagsSpriteHolder.GetSprite(languageCode.ToString());
		highlight.gameObject.SetActive(isHighlighted);
	}
}
