/*
 * Quest button for the time boxes. Init sets the type, shows either claim readiness or the quest's
 * new flag, and subscribes to TimeBoxes events that Unsubscribe removes. When a box becomes
 * claimable, it asks the panel to run the completed animation. Viewing the boxes clears the new
 * state and closes the tutorial balloon if one was spawned.
 */
using System;
using UnityEngine.UI;

public class TimeBoxesQuestButton : BaseQuestButton
{
	private QuestsPanel panel;
	private BalloonMessage balloon;

	public void Init(QuestsPanel panel)
	{
		this.Type = QuestType.TimeBoxes;

		this.panel = panel;
		this.SetBalloonText();
		if (TimeBoxes.Instance.CanClaim)
		{
			this.PrepareToAnimateAsCompleted();
		}
		else
		{
			this.SetRedMark(SpecialQuestManager.Instance.TimeBoxesQuest.IsNew);
			this.SetCompleted(false);
		}

		this.Button.onClick.AddListener(OnButtonClicked);

		// Show balloon if tutorial isnt done yet
		if (!TimeBoxes.Instance.IsTutorialDone)
		{
			var title = LocalizationManager.Instance.Get("gui.balloon.openBox");

			balloon = MapController.Instance.BalloonMsgManager
				.SpawnBalloon(title, this.Button.transform, 
					Corners.CornerType.Right, false, 
					10f, false, false);
		}

		TimeBoxes.Instance.CanClaimStateChanged += OnTimeBoxClaimStateChanged;
		TimeBoxes.Instance.TimeBoxesViewed += OnTimeBoxesViewed;
	}

	private void OnButtonClicked()
	{
		this.RaiseButtonClicked();
	}

	public override void Unsubscribe()
	{
		TimeBoxes.Instance.CanClaimStateChanged -= OnTimeBoxClaimStateChanged;
		TimeBoxes.Instance.TimeBoxesViewed -= OnTimeBoxesViewed;
		base.Unsubscribe();
	}

	private void OnTimeBoxClaimStateChanged(bool canClaim)
	{
		if (canClaim)
		{
			// The panel runs the completion effect rather than the button setting the state
			// itself.
			this.panel.AnimateCompletedQuest(this);
		}
		else
		{
			this.SetRedMark(SpecialQuestManager.Instance.TimeBoxesQuest.IsNew);
			this.SetCompleted(false);
		}
	}

	private void OnTimeBoxesViewed()
	{
		SpecialQuestManager.Instance.TimeBoxesQuest.RemoveNewState();
		// After viewing, the mark stays on only while a box can still be claimed.
		this.SetRedMark(TimeBoxes.Instance.CanClaim);

		if (this.balloon != null)
		{
			// Closed once and nulled, so later views skip it.
			balloon.Close();
			balloon = null;
		}
	}
}
