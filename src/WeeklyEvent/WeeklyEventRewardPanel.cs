/*
 * Shows one weekly event reward row: Init fills the text and the reward panel, and toggling the
 * panel's info opens a put-item menu listing the reward's items, pointed at the toggle. When that
 * menu closes, the handler unsubscribes itself and switches the toggle off.
 */
using UnityEngine;
using UnityEngine.UI;

internal class WeeklyEventRewardPanel : MonoBehaviour
{
	[SerializeField]
	private TextV2 rewardText;

	[SerializeField]
	private PrefabInstance rewardPanelInstance;

	private QuestReward reward;

	private RewardPanel rewardPanel;

	private void Awake()
	{
		this.rewardPanel = this.rewardPanelInstance.GetInstance<RewardPanel>();
		this.rewardPanel.ToggleInfoClicked += this.RewardPanel_ToggleInfoClicked;
	}

	public void Init(WeeklyEventReward reward)
	{
		this.reward = reward.Reward;
		// The localized text gets the top of the reward's position range as its one argument.
		this.rewardText.text = string.Format(LocalizationManager.Instance.Get("weeklyevent.menu.rewardPanel"), reward.PositionsForReward.MaxValue);
		this.rewardPanel.Set(this.reward, true, false);
	}

	private void RewardPanel_ToggleInfoClicked(Toggle obj)
	{
		MenuManager.Instance.Present<PutItemMenu>(delegate(PutItemMenu m)
		{
			Vector3[] array = new Vector3[4];
			(this.rewardPanel.ToggleInfo.transform as RectTransform).GetWorldCorners(array);
			// Corners 1 and 2 are top-left and top-right, so the arrow points at the toggle's
			// top-edge midpoint.
			Vector3 arrowPosition = m.transform.InverseTransformPoint((array[1] + array[2]) / 2f);
			PutItemMenuOptions putItemMenuOptions = new PutItemMenuOptions();
			putItemMenuOptions.SetItems(this.reward.Items, m.ItemsHolder);
			putItemMenuOptions.ArrowPosition = arrowPosition;
			m.Init(putItemMenuOptions);
			m.MenuClosed += this.M_MenuClosed;
		}, MenuManager.PresentMenuOptions.None);
	}

	private void M_MenuClosed(CommonMenu arg1, CommonMenu.CloseOptions arg2)
	{
		arg1.MenuClosed -= this.M_MenuClosed;
		this.rewardPanel.ToggleInfo.isOn = false;
	}
}
