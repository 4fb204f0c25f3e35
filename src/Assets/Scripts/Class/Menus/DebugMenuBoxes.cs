/*
 * Debug panel for picking a Shop.Box type and adding or removing unopened packs of it, with a
 * display of the current count and icon. The selected box is restored from LocalSave in Awake and
 * saved again each time it is switched. While the panel is enabled, the Shop's
 * AssistantPacksCountChanged event triggers Refresh.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;

/// <summary>
/// Низ дебаг меню
/// Даёт добавлять NPOC в ящики
/// </summary>

public class DebugMenuBoxes : MonoBehaviour {
	
	[SerializeField] private Button currencyRemove;
	[SerializeField] private Button currencyAdd;
	[SerializeField] private Button currencyAddMany;
	[SerializeField] private Button currencySwitch;
	[SerializeField] private TextV2 currencySwitchLabel;
	[SerializeField] private TextV2 currencyCount;
	[SerializeField] private Image currencyImage;

	private Shop.Box currentBox;
	

	void Awake()
	{
		Load();
		// RepeatButton passes a repeat count to each handler. GetRepeatMultiplier(repeatCount, 10,
		// 20) turns that count into the number of packs to add or remove.
		currencyAdd.gameObject.AddComponent<RepeatButton>().Clicked += OnButtonAddClicked;
		currencyRemove.gameObject.AddComponent<RepeatButton>().Clicked += OnButtonRemoveClicked;
		
		currencyAddMany.onClick.AddListener(OnButtonAddManyClicked);
		currencySwitch.onClick.AddListener(OnSwitchClicked);
	}

	void OnEnable()
	{
        for (Shop.Box box = Shop.Box.Shop_Box1; box < Shop.Box.Last; box++)
        {
            Shop.Instance.AssistantPacksCountChanged += OnPacksCountChanged;
        }

        Refresh();
	}

	void OnDisable()
	{
        for (Shop.Box box = Shop.Box.Shop_Box1; box < Shop.Box.Last; box++)
        {
            Shop.Instance.AssistantPacksCountChanged -= OnPacksCountChanged;
        }
	}

	private void OnPacksCountChanged()
	{
		Refresh();
	}
	
	/// <summary>
	/// Falls back to Shop_Box1 when the saved value is empty or cannot be parsed; a parse failure
	/// is only logged.
	/// </summary>
	private void Load()
	{
		string boxStr =  Settings.Instance.LocalSave.LastDebugBoxSelected;
		if(string.IsNullOrEmpty(boxStr))
		{
			currentBox = Shop.Box.Shop_Box1;
		}
		else
		{
			try
			{
				currentBox = (Shop.Box)Enum.Parse(typeof(Shop.Box), boxStr);
			}
			catch(Exception e)
			{
				Debug.LogWarning("Failed to parse box: " + e.Message + " ;boxStr: " + boxStr);
				currentBox = Shop.Box.Shop_Box1;
			}
		}
		
	}

	private void Refresh()
	{
		currencySwitchLabel.text = currentBox.ToString();
		currencyCount.text = Shop.Instance.GetUnopenedAssistantPacksCount(currentBox).ToString();
		// The icon sprite name is "award_box_" plus the box name.
		currencyImage.SetSprite(Game.Instance.RewardResources.AwardIcons.GetSprite("award_box_" + currentBox));
	}

	private void OnButtonAddClicked(int repeatCount)
	{
		Shop.Instance.AddUnopenedPack(currentBox, RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20));
		Refresh();
	}

	private void OnButtonRemoveClicked(int repeatCount)
	{
		// The amount removed is capped at the current count; for example, with 3 packs and a
		// multiplier of 10, only 3 are subtracted.
		int toRemoveCount = Math.Min(Shop.Instance.GetUnopenedAssistantPacksCount(currentBox), RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20));
		Shop.Instance.AddUnopenedPack(currentBox, -toRemoveCount);
	}

	private void OnButtonAddManyClicked()
	{
		Shop.Instance.AddUnopenedPack(currentBox, 5);
	}

	private void OnSwitchClicked()
	{
		int curInt = (int)currentBox;
		curInt++;
		// Cycles through boxes in enum order and wraps to 0 at Last, so the wrap relies on
		// Shop.Box values running from 0 up to Last.
		if(curInt >= (int)Shop.Box.Last)
		{
			curInt = 0;
		}
		currentBox = (Shop.Box)curInt;
		Settings.Instance.LocalSave.LastDebugBoxSelected = currentBox.ToString();
		Refresh();
	}
}
