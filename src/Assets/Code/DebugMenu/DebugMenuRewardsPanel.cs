/*
 * One editable row of the rewards debug screen. It holds a QuestReward and shows it as text. The
 * plus button re-parses the text, grants a resolved copy through a chest animation and asks the
 * owner to save. The minus button asks the owner to remove this row and then to save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DebugMenuRewardsPanel : MonoBehaviour
{
	[SerializeField] private InputField input;
	[SerializeField] private Button buttonPlus;
	[SerializeField] private Button buttonMinus;
	[SerializeField] private ChestPlace chestPlacePrefab;

	/// <summary>
	/// Both events start with empty handlers, so raising them without subscribers is harmless.
	/// </summary>
	public event Action<DebugMenuRewardsPanel> RequireRemove = a => { };
	public event Action RequireSave = () => { };
	
	public QuestReward Reward { get; set; }

	/// <summary>
	/// Init has to run before the buttons are used, because it attaches their listeners and sets
	/// Reward.
	/// </summary>
	public void Init(QuestReward r)
	{
		Reward = r;
		input.text = QuestRewardSaveToString.SaveToString(r);
		buttonPlus.onClick.AddListener(OnButtonPlusClick);
		buttonMinus.onClick.AddListener(OnButtonMinusClick);
	}

	private void OnButtonMinusClick()
	{
		RequireRemove(this);
		RequireSave();
	}

	private void OnButtonPlusClick()
	{
		// The text is re-parsed on every press, and parse messages appear as warnings. The result
		// replaces Reward, which is what Save serializes.
		Reward = QuestReward.Parse(input.text, msg =>
		{
			WarningMessageManager.Instance.ShowMessage(msg);
		});

		var chestPlace = Instantiate(chestPlacePrefab, MapController.Instance.CanvasHUD.transform, false);
		// Resolve with the Common seed is called on a clone, not on Reward itself.
		var cl = Reward.Clone();
		cl.Resolve(DropManager.RandomSeed.Common);
		var splitR = QuestRewardSplit.Split(cl);

		chestPlace.AllChestsOpened += () =>
		{
			StartCoroutine(AllOpened(chestPlace));
		};
		chestPlace.Prepare();
		// When NoManualOpen is true, chests skip manual opening and the chest move animation is
		// turned off.
		chestPlace.AnimateChestsMove = !DebugMenuRewards.NoManualOpen;
		chestPlace.SkipManualOpen = DebugMenuRewards.NoManualOpen;
		chestPlace.GiveRewardAndSpawnChests(splitR,
			RouletteRewardChestPlace.GetChestsPositions(splitR.Count), DropManager.RandomSeed.Common);

		var img = input.gameObject.GetComponent<Image>();
		img.color = Color.white;
		// Flashes the input field green and back, as a single yoyo of two loops, to confirm the
		// grant.
		img.DOColor(new Color32(187, 211, 141, 255), 0.15f).SetLoops(2, LoopType.Yoyo);

		RequireSave();
	}

	private IEnumerator AllOpened(ChestPlace chestPlace)
	{
		// Waits half a second after the last chest opens, then sends all rewards and removes the
		// chest place.
		yield return new WaitForSeconds(0.5f);
		chestPlace.SendAllRewards(true);
		Destroy(chestPlace.gameObject);
	}
}
