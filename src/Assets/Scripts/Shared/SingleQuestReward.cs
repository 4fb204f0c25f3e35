/*
 * Fills one reward slot from the display data that the game's reward resources build for a
 * QuestReward. Init can give the reward first. In popup mode it hides the category, the title and
 * the stats, and in debug mode it shows the reward's saved string. AppearAnimation and
 * AnimateFlyingReward add a pop-in tween and a flight that starts at the icon.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// Shows one element of a reward: its icon and light, its amount, its name and stats.
public class SingleQuestReward : MonoBehaviour
{
	[SerializeField]
	private CanvasGroup canvasGroup;

	[SerializeField]
	private Image icon;

	[SerializeField]
	private Image iconLight;

	[SerializeField]
	private Animator iconAnimator;

	[SerializeField]
	private Image partBackground;

	[SerializeField]
	private Image popupBackground;

	[SerializeField]
	private RewardPanel rewardPanel;

	[SerializeField]
	private TextV2 categoryText;

	[SerializeField]
	private TextV2 bottomTitleText;

	[SerializeField]
	private SmallCharacteristicsPanelsList characteristics;

	[SerializeField]
	private TextV2 debugText;

	public QuestReward Reward { get; private set; }

	public void Init(QuestReward reward, bool hideResolved = false, bool giveReward = false, bool debugMode = false, bool becomePopup = false)
	{
		Reward = reward;
		if (giveReward)
		{
			reward.Give();
		}

		var data = Game.Instance.RewardResources.GetSingleRewardData(reward, hideResolved);

		// An animated reward replaces the static icon, so exactly one of the icon and the animator
		// is active.
		icon.gameObject.SetActive(data.Animator == null);
		icon.sprite = data.Icon;
		icon.transform.localScale = data.IconScale;
		iconLight.sprite = data.Light;

		iconAnimator.gameObject.SetActive(data.Animator != null);
		if (data.Animator != null)
		{
			iconAnimator.runtimeAnimatorController = data.Animator;
			iconAnimator.Play(data.AnimationStateName);
		}

		partBackground.gameObject.SetActive(data.RequirePartBG);
		popupBackground.gameObject.SetActive(becomePopup);

		rewardPanel.gameObject.SetActive(data.RequireRewardPanel);
		if (data.RequireRewardPanel)
		{
			rewardPanel.Set(reward);
		}

		// In popup mode null is passed, and SetText hides the text object.
		SetText(categoryText, becomePopup ? null : data.Category);
		SetText(bottomTitleText, becomePopup ? null : data.BottomTitle);

		characteristics.gameObject.SetActive(!becomePopup && data.CharacteristicsInit != null);
		// This reads the active state set just above, so the init delegate runs only outside
		// popups and only when a delegate exists.
		if (characteristics.gameObject.activeSelf)
		{
			data.CharacteristicsInit(characteristics);
		}

		SetText(debugText, debugMode ? QuestRewardSaveToString.SaveToString(reward) : null);
	}

	public void AppearAnimation()
	{
		// The element starts hidden at zero scale. Both tweens start at time zero: scale reaches
		// one in 0.3 s with an overshoot, and alpha reaches one in 0.2 s.
		canvasGroup.alpha = 0f;
		transform.localScale = Vector3.zero;

		DOTween.Sequence()
			.Append(transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack))
			.Insert(0f, canvasGroup.DOFade(1f, 0.2f));
	}

	public void AnimateFlyingReward(QuestReward reward, FlyingMoney.Options options = FlyingMoney.Options.None)
	{
		Game.Instance.FlyingRewardAnimator.AnimateReward(reward, SetStartPosition, null, options);
	}

	private void SetStartPosition(RewardType rewardType, FlyingRewardAnimator.Positions positions)
	{
		// Only the start position is set, and it is taken from the static icon image.
		positions.StartPosition = new FlyingMoney.AnimPosition(icon);
	}

	private static void SetText(TextV2 text, string value)
	{
		// A null or empty value hides the text object, but the value is still assigned.
		text.gameObject.SetActive(!string.IsNullOrEmpty(value));
		text.text = value;
	}
}
