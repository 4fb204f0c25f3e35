/*
 * Debug screen that lists editable reward definitions and can grant each one. The list is kept in
 * the local save as serialized QuestRewards joined by '#'. Preset rewards are serialized the same
 * way when nothing is saved. Each row asks this screen to remove it or to save the whole list, and
 * the list is saved again on disable. The static NoManualOpen, set on open and bound to the
 * toggle, tells rows how to open the reward chests. The map UI switches to BlackCamera while the
 * screen is open and back to Default on disable.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DebugMenuRewards : MonoBehaviour
{
	[SerializeField] private DebugMenuRewardsPanel panelPrefab;
	[SerializeField] private RectTransform content;
	[SerializeField] private Button buttonAdd;
	[SerializeField] private Button buttonClose;
	[SerializeField] private ScrollRect scroll;
	[SerializeField] private Toggle toggleHidding;
	
	public static bool NoManualOpen { get; set; }
	
	private List<DebugMenuRewardsPanel> panels = new List<DebugMenuRewardsPanel>();

	private void Awake()
	{
		// Reset to true on every open; after that the toggle's listener overwrites it.
		NoManualOpen = true;
		
		// Iterates backwards over the children so indices stay valid while existing rows are
		// destroyed.
		for (var i = content.childCount-1; i >= 0; i--)
		{
			Destroy(content.GetChild(i).gameObject);
		}
		panels.Clear();
		
		var all = Settings.Instance.LocalSave.DebugMenuRewardsList;
		// Presets are used whenever the saved string is null or empty. That includes after every
		// row has been removed, because Save then stores an empty string.
		if (string.IsNullOrEmpty(all))
		{
			// create presets
			var presets = new List<QuestReward>();
			var preset = new QuestReward();
			preset.XP = 25;
			presets.Add(preset);
			
			preset = new QuestReward();
			preset.Stamina = 2;
			presets.Add(preset);
			
			preset = new QuestReward();
			preset.Currencies[InGameCurrencies.Coins] = 2;
			presets.Add(preset);
			
			preset = new QuestReward();
			preset.Currencies[InGameCurrencies.Spins] = 2;
			presets.Add(preset);
			
			preset = new QuestReward();
			preset.Packs.Add(Shop.Box.Shop_Box1, 1);
			preset.Packs.Add(Shop.Box.LegBox, 1);
			presets.Add(preset);
			
			preset = new QuestReward();
			preset.Items.Add(ItemStorage.Instance.GetAbstractItem("item_bread", true), 1);
			presets.Add(preset);
			
			preset = new QuestReward();
			preset.Items.Add(ItemStorage.Instance.GetAbstractItem("item_chocolate", true), 1);
			presets.Add(preset);
			
			preset = new QuestReward();
			preset.Items.Add(ItemStorage.Instance.GetAbstractItem("item_blood", true), 1);
			presets.Add(preset);
			
			preset = new QuestReward();
			preset.Buffs.Add(BuffManager.Type.EnhancedTeam, 1);
			presets.Add(preset);
			
			preset = new QuestReward();
			preset.Buffs.Add(BuffManager.Type.ImprovedGenerator, 1);
			presets.Add(preset);
			
			preset = new QuestReward();
			preset.Buffs.Add(BuffManager.Type.EnergyDrink, 1);
			presets.Add(preset);
			
			preset = new QuestReward();
			preset.CarParts.Add(CarPartId.Window2, 1);
			presets.Add(preset);
			
			preset = new QuestReward();
			preset.Paints.Add(PaintManager.Paint.red);
			presets.Add(preset);
			
			preset = new QuestReward();
			preset.RandomItems.Add(QuestReward.RandomElement.Parse(new []
			{
				"RandomItems 1 CommonItem RareItem"
			},QuestReward.RandomElement.Category.Item));
			presets.Add(preset);
			
			preset = new QuestReward();
			preset.RandomBuffs = 1;
			presets.Add(preset);
			
			preset = new QuestReward();
			preset.RandomPaints = 1;
			presets.Add(preset);
			
			// Each reward ends with '#', so the string has a trailing separator. The split below
			// drops the empty last piece with RemoveEmptyEntries. This relies on a serialized
			// reward never containing '#'.
			var sb = new StringBuilder();
			foreach (var p in presets)
			{
				sb.Append(QuestRewardSaveToString.SaveToString(p));
				sb.Append("#");
			}

			all = sb.ToString();
		}

		var allA = all.Split(new char[] {'#'}, StringSplitOptions.RemoveEmptyEntries);
		foreach (var a in allA)
		{
			// Parsed with a null message callback, so no parse warnings are shown for stored
			// entries.
			CreatePanel(QuestReward.Parse(a, null));
		}

		buttonAdd.onClick.AddListener(OnButtonAddClick);
		buttonClose.onClick.AddListener(OnButtonCloseClick);
		toggleHidding.onValueChanged.AddListener(c => NoManualOpen = c);
		MapController.Instance.ToggleUI(MapController.MapUIStates.BlackCamera);
	}

	private void OnButtonCloseClick()
	{
		gameObject.SetActive(false);
		// SetActive(false) runs OnDisable, and with it Save and the UI restore, immediately rather
		// than when Destroy takes effect.
		Destroy(gameObject);
	}

	private void OnButtonAddClick()
	{
		CreatePanel(new QuestReward());
	}

	private void CreatePanel(QuestReward r)
	{
		var panel = Instantiate(panelPrefab, content);
		panel.Init(r);
		panels.Add(panel);
		panel.RequireRemove += OnPanelRequireRemove;
		panel.RequireSave += OnPanelRequireSave;
		
		// Tweens the scroll to the bottom over half a second, where the new row was appended.
		scroll.DOVerticalNormalizedPos(0f, 0.5f);
	}

	private void OnPanelRequireSave()
	{
		Save();
	}

	private void OnPanelRequireRemove(DebugMenuRewardsPanel panel)
	{
		// The row leaves the list before the save that follows, because the row raises
		// RequireRemove before RequireSave.
		panels.Remove(panel);
		Destroy(panel.gameObject);
	}

	private void OnDisable()
	{
		Save();
		// Checked because OnDisable can run during teardown, when the map controller may already
		// be gone.
		if (MapController.Instance != null)
		{
			MapController.Instance.ToggleUI(MapController.MapUIStates.Default);
		}
	}

	private void Save()
	{
		var sb = new StringBuilder();
		foreach (var p in panels)
		{
			var r = p.Reward;
			sb.Append(QuestRewardSaveToString.SaveToString(r));
			sb.Append("#");
		}

		Settings.Instance.LocalSave.DebugMenuRewardsList = sb.ToString();
	}
}
