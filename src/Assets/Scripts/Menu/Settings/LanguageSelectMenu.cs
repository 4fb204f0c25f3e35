/*
 * Lists the game's languages for picking one, and applies a choice by fading the screen, setting
 * the language and reloading the scene. Init resets the scroll and sizes the viewport. The item
 * panels are then created once, one frame later, one per language code from 0 up to LanguageCount.
 * Picking the current language just closes the menu.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LanguageSelectMenu : CommonMenu
{
	/// <summary>
	/// Panels are created for language codes 0 to 7 by casting each index to
	/// LocalizationManager.LanguageCode.
	/// </summary>
	private const int LanguageCount = 8;

	[SerializeField] private CanvasGroup mainContent;
	[SerializeField] private VerticalLayoutGroup itemPanelsParent;
	[SerializeField] private ScrollRect scroller;
	[SerializeField] private TextV2 headerText;
	[SerializeField] private LanguageSelectPanel prefabPanel;
	[SerializeField] private RawImage fadeFg;

	private List<LanguageSelectPanel> panels = new List<LanguageSelectPanel>();

	protected override void Awake()
	{
		base.Awake();
		FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);

		scroller.gameObject.AddComponent<ScrollRectWatchDog>();
		// Clears any children already under the item parent so that only panels made by
		// CreateItemPanel remain.
		for (int i = 0; i < itemPanelsParent.transform.childCount; i++)
		{
			Destroy(itemPanelsParent.transform.GetChild(i).gameObject);
		}
		headerText.text = "Choose language:";
	}

	public override void Hide()
	{
		base.Hide();
		// Hiding is immediate: the object is deactivated and HideFinished is raised without
		// waiting for any animation.
		gameObject.SetActive(false);
		RaiseHideFinished();
	}

	public void Init()
	{
		// A y of 1 puts the list at its top.
		scroller.normalizedPosition = new Vector2(0f, 1f);

		// set scroller size
		var element = scroller.viewport.GetComponent<LayoutElement>();
		float visibleItemsCount = LanguageCount;
		// constants from inspector
		const float maxItems = 5.5f; // items can be scrolled
		const float itemHeight = 44f;
		const float itemSpacing = 1f;

		if (visibleItemsCount > maxItems)
		{
			visibleItemsCount = maxItems;
		}
		// With 8 languages capped to 5.5 visible: 5.5 × 44 + 4.5 × 1 = 246.5.
		float scrollerHeight = visibleItemsCount*itemHeight + (visibleItemsCount - 1)*itemSpacing;
		element.preferredHeight = scrollerHeight;

		if (panels.Count == 0)
		{
			StartCoroutine(CoDelayedInitItems());
		}
	}

	private IEnumerator CoDelayedInitItems()
	{
		yield return null;
		// Init may start this coroutine more than once before the frame passes, since panels stays
		// empty until here; this check keeps the list from being built twice.
		if (panels.Count != 0)
		{
			// init happened, do not do anything
			yield break;
		}

		var currentLang = LocalizationManager.Instance.CurrentLanguageCode;
		for (int i = 0; i < LanguageCount; i++)
		{
			var languageCode = (LocalizationManager.LanguageCode) i;
			CreateItemPanel(languageCode, languageCode == currentLang);
		}
	}

	private void CreateItemPanel(LocalizationManager.LanguageCode languageCode, bool isHighlighted)
	{
		var panel = Instantiate(prefabPanel, itemPanelsParent.transform, false);

		panel.Init(languageCode, isHighlighted);
		panel.PanelClicked += OnPanelPressed;
		panels.Add(panel);
	}

	private void OnPanelPressed(LanguageSelectPanel panel)
	{
		// LanguageCode and Language are matched by their underlying number.
		LocalizationManager.Language language = (LocalizationManager.Language) panel.LanguageCode;
		if (LocalizationManager.Instance.CurrentLanguage == language)
		{
			RaiseMenuClosed();
			return;
		}

		AnimateLanguageChange(language);
	}

	private void AnimateLanguageChange(LocalizationManager.Language language)
	{
		// Input is locked before the fade. The language is set and the scene reloaded only when
		// the 0.5 s overlay fade completes, which runs alongside the 0.1 s content fade.
		Lock();
		mainContent.DOFade(0f, 0.1f);
		fadeFg.gameObject.SetActive(true);
		fadeFg.DOFade(1f, 0.5f)
			.SetEase(Ease.OutQuad)
			.OnComplete(() =>
			{
				LocalizationManager.Instance.CurrentLanguage = language;
				SceneSwitcher.Instance.ReloadScene();
			});
	}
}
