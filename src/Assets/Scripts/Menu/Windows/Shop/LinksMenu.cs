/*
 * Base for window menus built from a shared content prefab plus one panel for each type the
 * subclass lists. Awake spawns the panels under the content's holder and keys them by type. Show
 * sets the localized caption and giver sprite, then hands this menu to each panel and refreshes
 * it. The close button and canvas group come from the content instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class LinksMenu : WindowMenu
{
	[SerializeField] private Sprite giverSprite;
	[SerializeField] private PrefabInstance linksMenuContentInstance;		// to not spawn in every subclass

	private LinksMenuContent linksMenuContent;

	private Dictionary<LinksMenuPanel.LinksMenuPanelType, LinksMenuPanel> spawnedPanels;

	protected abstract string Caption { get; }
	protected abstract LinksMenuPanel.LinksMenuPanelType[] PanelsToSpawn { get; }
	protected override Button ButtonClose { get { return LinksMenuContent.ButtonClose; } }
	protected override CanvasGroup CanvasGroup { get { return LinksMenuContent.CanvasGroup; } }
	protected Dictionary<LinksMenuPanel.LinksMenuPanelType, LinksMenuPanel> SpawnedPanels { get { return spawnedPanels; } }
	/// <summary>
	/// Resolved from the prefab instance on first access and cached, so Awake and the close-button
	/// and canvas-group overrides can use it without any earlier setup.
	/// </summary>
	protected LinksMenuContent LinksMenuContent { get { return linksMenuContent ?? (linksMenuContent = linksMenuContentInstance.GetInstance<LinksMenuContent>()); } }

	protected override void Awake()
	{
		base.Awake();
		FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);

		spawnedPanels = new Dictionary<LinksMenuPanel.LinksMenuPanelType, LinksMenuPanel>();

		// instantiating panels
		LinksMenuPanel.LinksMenuPanelType[] panelsOrder = PanelsToSpawn;
		// Panels appear under PanelsHolder in PanelsToSpawn order; a repeated type would make
		// Dictionary.Add throw.
		foreach (LinksMenuPanel.LinksMenuPanelType panelType in panelsOrder)
		{
			LinksMenuPanel panel = Instantiate(LinksMenuContent.PanelPrefab);
			panel.transform.SetParent(LinksMenuContent.PanelsHolder.transform, false);
			panel.Init(panelType);
			spawnedPanels.Add(panelType, panel);
		}
	}

	public override void Show()
	{
		base.Show();

		// set common panel info
		LinksMenuContent.Caption = LocalizationManager.Instance.Get(Caption);
		LinksMenuContent.GiverImage.sprite = giverSprite;

		// init spawned panels
		foreach (var panelTypeAndPanel in spawnedPanels)
		{
			panelTypeAndPanel.Value.SetCurrency(this);
			panelTypeAndPanel.Value.UpdatePanel();
		}
	}

	public override bool CanSaveState()
	{
		// This menu's state is never saved.
		return false;
	}
}
