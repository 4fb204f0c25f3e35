/*
 * Shows one loot reward as a clickable card. Init gives the reward with the passed seed, then
 * builds a child reward view with giveReward false. A click disables the button, raises Clicked,
 * then fades the card out over 0.2 s and destroys it. DoBubble plays a squash-and-spring scale
 * pulse. Each animation holds a high-FPS request under a per-instance key, and the request is
 * released when its tween is killed.
 */
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FxLootPackItem : MonoBehaviour
{
	[SerializeField]
	CanvasGroup canvasGroup;

	[SerializeField]
	Button button;

	[SerializeField]
	SingleQuestReward singleRewardPrefab;

	SingleQuestReward singleReward;

	/// <summary>
	/// Starts with an empty handler, so raising it needs no null check.
	/// </summary>
	public event Action<FxLootPackItem> Clicked = a => { };

	public QuestReward Reward { get; private set; }
	public CanvasGroup CanvasGroup { get { return canvasGroup; } }
	public bool IsClicked { get; private set; }
	/// <summary>
	/// True only when the reward holds a positive count of an item whose type is RareItem.
	/// </summary>
	public bool IsRare { get { return Reward != null && Reward.Items.Any(p => p.Value > 0 && p.Key.Type == ItemType.RareItem); } }


	void Start()
	{
		button.onClick.AddListener(OnDownAction);
	}

	public void Init(QuestReward reward, DropManager.RandomSeed seed)
	{
		Reward = reward;
		Reward.Give(true, true, seed);
		singleReward = Instantiate(singleRewardPrefab, transform, false);
		singleReward.Init(Reward, becomePopup:true, giveReward:false);
	}

	void OnDownAction()
	{
		button.interactable = false;
		IsClicked = true;

		Clicked(this);

		var sender = GetType().Name + "_OnDownAction" + GetInstanceID();
		FpsManager.Instance.PushHighFps(sender);

		canvasGroup.DOFade(0.0f, 0.2f)
			.OnComplete(() => Destroy(gameObject))
			.OnKill(() => FpsManager.Instance.PopFps(sender));
	}

	/// <summary>
	/// Needs Init to have run first, because it scales the reward view that Init creates.
	/// </summary>
	public void DoBubble()
	{
		var initialScale = Vector3.one;
		singleReward.transform.localScale = initialScale;
		var sender = GetType().Name + "_DoBubble" + GetInstanceID();
		FpsManager.Instance.PushHighFps(sender);

		DOTween.Sequence()
			.Append(singleReward.transform.DOScale(initialScale * 0.85f, 0.1f).SetEase(Ease.OutQuad))
			.Append(singleReward.transform.DOScale(initialScale, 0.8f).SetEase(Ease.OutElastic))
			.OnKill(() => FpsManager.Instance.PopFps(sender));
	}
}
