/*
 * Shows the weekly event among the quest buttons. Init plays the completed animation when a reward
 * menu is pending, and otherwise shows the "new" red mark. It then subscribes to the manager's
 * applied event and to its timer. Unsubscribe detaches both before the base cleanup.
 */
using System;
using UnityEngine;

public class WeeklyEventQuestButton : BaseQuestButton
{
	[SerializeField]
	private TextV2 timerText;

	public void Init()
	{
		this.Type = QuestType.WeeklyEvent;

		this.SetBalloonText();
		if (WeeklyEventManager.Instance.NeedShowRewardMenu)
		{
			this.PrepareToAnimateAsCompleted();
		}
		else
		{
			this.SetRedMark(SpecialQuestManager.Instance.WeeklyEventQuest.IsNew);
			this.SetCompleted(false);
		}

		this.Button.onClick.AddListener(this.OnButtonClicked);

		WeeklyEventManager.Instance.EventApplied += this.OnEventApplied;
		WeeklyEventManager.Instance.EventData.TimerUpdated += this.OnTimerUpdated;
	}

	public override void Unsubscribe()
	{
		WeeklyEventManager.Instance.EventApplied -= this.OnEventApplied;
		WeeklyEventManager.Instance.EventData.TimerUpdated -= this.OnTimerUpdated;
		base.Unsubscribe();
	}

	private void OnButtonClicked()
	{
		SpecialQuestManager.Instance.WeeklyEventQuest.RemoveNewState();
		// Opening clears the "new" state, yet the mark stays lit while a reward menu still waits.
		this.SetRedMark(WeeklyEventManager.Instance.NeedShowRewardMenu);
		this.RaiseButtonClicked();
	}

	private void OnEventApplied()
	{
		this.SetRedMark(SpecialQuestManager.Instance.WeeklyEventQuest.IsNew || WeeklyEventManager.Instance.NeedShowRewardMenu);
	}

	private void OnTimerUpdated(TimeSpan timeLeft)
	{
		// Each timer tick rewrites the label with the remaining duration.
		this.timerText.text = TimeUtils.GetDurationText(timeLeft);
	}
}
