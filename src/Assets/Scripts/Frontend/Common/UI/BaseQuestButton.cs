/*
 * Base component for a quest-panel button. It holds the quest type, the red "new" mark, a text
 * balloon and a QuestAnimation that it adds to its own object in Awake, so Init has to run after
 * Awake. Subclasses override SetCompleted and Unsubscribe, and call SetBalloonText,
 * PrepareToAnimateAsCompleted and RaiseButtonClicked. AnimateAsCompleted plays a shake, then
 * restores the mark and the completed look and fades the balloon in and out.
 * OnAppearedOnQuestsPanel passes the type on to the matching quest object in SpecialQuestManager,
 * or to SellerManager for the trader.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class BaseQuestButton : MonoBehaviour
{
	/// <summary>
	/// Starts with an empty delegate so RaiseButtonClicked can invoke it with no null check when
	/// nothing is subscribed.
	/// </summary>
	public event Action<BaseQuestButton> ButtonClicked = delegate {};

	/// <summary>
	/// The values are explicit and not contiguous (3 is absent), so keep the existing numbers when
	/// adding members.
	/// </summary>
	public enum QuestType
	{
		CrashSupport = 1,
		CoinsVideo = 2,
		StaminaVideo = 4,
		TimeBoxes = 5,
		RateGame = 6,
		Trader = 7,
		Offers = 8,
		DownloadDA = 9,
		Inbox = 10,
		Roulette = 11,
		WeeklyEvent = 12,
		ValuePack = 13,
		DailyQuest = 14,
	}

	#region Scene Objects
	[SerializeField]
	private Button button;

	[SerializeField]
	private Image imageNew;

	[SerializeField]
	private CanvasGroup groupBalloon;

	[SerializeField]
	private TextV2 textBalloon;
	#endregion

	/// <summary>
	/// Holds the running completion animation. Its OnKill handler sets this field back to null, so
	/// it is non-null only while that sequence is alive.
	/// </summary>
	private Sequence sequenceCompleted;
	
	public QuestType Type
	{
		get;
		protected set;
	}

	public bool NeedAnimateAsCompleted
	{
		get;
		set;
	}

	public bool IsInteractable
	{
		get
		{
			return this.button.interactable;
		}
	}

	public bool LastSibling
	{
		get;
		set;
	}

	public QuestAnimation QuestAnimation
	{
		get;
		private set;
	}

	public Button Button
	{
		get
		{
			return this.button;
		}
	}

	protected Image ImageNew
	{
		get
		{
			return this.imageNew;
		}
	}

	protected virtual void Awake()
	{
		// The balloon starts hidden and is shown only by AnimateAsCompleted.
		this.groupBalloon.gameObject.SetActive(false);
		// Added at runtime, so QuestAnimation is null until Awake has run.
		this.QuestAnimation = this.gameObject.AddComponent<QuestAnimation>();
	}

	protected virtual void OnDestroy()
	{
		// Kills the completion sequence so its callbacks don't touch a destroyed object, then lets
		// the subclass remove its external event handlers.
		TweenUtils.KillAndNull(ref this.sequenceCompleted);
		this.Unsubscribe();
	}

	public void Init(QuestsPanel.PanelType panelType)
	{
		// Only the Left panel passes true; every other panel type passes false.
		this.QuestAnimation.Init(panelType == QuestsPanel.PanelType.Left);
	}

	public void Init(QuestsPanel.PanelType panelType, QuestType type)
	{
		this.Type = type;
		this.Init(panelType);
	}

	public virtual void Unsubscribe()
	{
	}

	protected void RaiseButtonClicked()
	{
		this.ButtonClicked(this);
	}

	/// <summary>
	/// Chooses the localisation key by type: RateGame and DownloadDA have their own text, and every
	/// other type shows the generic completion text.
	/// </summary>
	protected void SetBalloonText()
	{
		string key;
		switch (this.Type)
		{
			case QuestType.RateGame:
				key = "gui.menu.rate.needfeedback";
				break;

			case QuestType.DownloadDA:
				key = "quest.firstDeadAhead.balloon";
				break;

			default:
				key = "quest.complete";
				break;
		}

		this.textBalloon.text = LocalizationManager.Instance.Get(key);
	}

	public void SetRedMark(bool active)
	{
		this.ImageNew.gameObject.SetActive(active);
	}

	public virtual void SetCompleted(bool isCompleted)
	{
	}

	/// <summary>
	/// Clears the pending flag and shows the plain look while the button shakes. After the shake it
	/// turns the red mark and completed look back on. After 0.3 s the balloon fades in over 0.1 s,
	/// stays for 2 s and fades out over 0.3 s. The balloon object stays active at alpha 0
	/// afterwards.
	/// </summary>
	public void AnimateAsCompleted()
	{
		this.NeedAnimateAsCompleted = false;
		this.SetRedMark(false);
		this.SetCompleted(false);

		// Alpha is reset before the balloon is activated, so the fade-in always starts from fully
		// transparent.
		this.groupBalloon.alpha = 0f;

		if (this.sequenceCompleted != null)
		{
			// Killing the old sequence runs its OnKill, which nulls the field before the new
			// sequence is stored.
			this.sequenceCompleted.Kill();
		}

		this.sequenceCompleted = this.QuestAnimation.CreateSequenceShake();
		// Resets the field when this sequence is killed, so a finished or replaced sequence is not
		// referenced again.
		this.sequenceCompleted.OnKill(() => this.sequenceCompleted = null);

		this.sequenceCompleted
			.AppendCallback(() =>
			{
				this.SetRedMark(true);
				this.SetCompleted(true);
			})
			.AppendInterval(0.3f)
			.AppendCallback(() => this.groupBalloon.gameObject.SetActive(true))
			.Append(this.groupBalloon.DOFade(1f, 0.1f))
			.AppendInterval(2f)
			.Append(this.groupBalloon.DOFade(0f, 0.3f))
			.Play();
	}

	public void DisableButton()
	{
		this.button.interactable = false;
	}

	/// <summary>
	/// Tells the quest behind this button that it has been shown on the panel. Trader sets a flag
	/// on SellerManager instead of calling a quest object.
	/// </summary>
	public void OnAppearedOnQuestsPanel()
	{
		switch (this.Type)
		{
			case QuestType.CrashSupport:
				SpecialQuestManager.Instance.CrashQuest.SetAppearedOnQuestsPanel();
				break;

			case QuestType.CoinsVideo:
			case QuestType.StaminaVideo:
				SpecialQuestManager.Instance.GetVideoQuest(this.Type).SetAppearedOnQuestsPanel();
				break;

			case QuestType.TimeBoxes:
				SpecialQuestManager.Instance.TimeBoxesQuest.SetAppearedOnQuestsPanel();
				break;

			case QuestType.Roulette:
				SpecialQuestManager.Instance.RouletteQuest.SetAppearedOnQuestsPanel();
				break;

			case QuestType.RateGame:
				SpecialQuestManager.Instance.RateGameQuest.SetAppearedOnQuestsPanel();
				break;

			case QuestType.DownloadDA:
				SpecialQuestManager.Instance.CrossPromoQuestDA.SetAppearedOnQuestsPanel();
				break;

			case QuestType.Trader:
				SellerManager.Instance.DidAppearOnQuestsPanel = true;
				break;

			case QuestType.Offers:
				SpecialQuestManager.Instance.OffersQuest.SetAppearedOnQuestsPanel();
				break;

			case QuestType.ValuePack:
				SpecialQuestManager.Instance.ValuePackQuest.SetAppearedOnQuestsPanel();
				break;

			case QuestType.DailyQuest:
				SpecialQuestManager.Instance.DailyQuest.SetAppearedOnQuestsPanel();
				break;

			case QuestType.Inbox:
				SpecialQuestManager.Instance.Inbox.SetAppearedOnQuestsPanel();
				break;

			case QuestType.WeeklyEvent:
				SpecialQuestManager.Instance.WeeklyEventQuest.SetAppearedOnQuestsPanel();
				break;

			default:
				// Reached for any type that has no case above.
				throw new InvalidOperationException();
		}	
	}

	/// <summary>
	/// Sets the button up for a later AnimateAsCompleted: the red mark is on, the look is plain,
	/// and NeedAnimateAsCompleted records that the animation is still owed.
	/// </summary>
	protected void PrepareToAnimateAsCompleted()
	{
		this.NeedAnimateAsCompleted = true;
		this.SetRedMark(true);
		this.SetCompleted(false);
	}
}
