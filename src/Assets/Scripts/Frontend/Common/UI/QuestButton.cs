/*
 * Quest-panel button for special quests, built on BaseQuestButton. InitSpecial sets the type and
 * balloon text, picks a head sprite, sets the starting red mark and background from the matching
 * quest object, and adds the click handler. The video and trader types also subscribe to external
 * events, which Unsubscribe removes. SetCompleted maps each type to a gold, green or red
 * background sprite pair. A click clears the quest's new state before raising ButtonClicked.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class QuestButton : BaseQuestButton
{
	/// <summary>
	/// The names are used to build sprite names in SetQuestTap; for example Gold gives
	/// "quest_gold".
	/// </summary>
	private enum QuestTap
	{
		Gold = 0,
		Green = 1,
		Red = 2
	}

	#region Scene Objects
	[SerializeField]
	private SpriteHolder questTapHolder;

	[SerializeField]
	private Transform headHolder;

	[SerializeField]
	private Image imageHead;

	[SerializeField]
	private UnitsHeadsStorage heads;
	#endregion

	/// <summary>
	/// The head holder's rest y, taken in Awake. The pointer handlers offset from this value rather
	/// than from the current position, so repeated presses do not add up.
	/// </summary>
	private float headMaskOriginY;

	protected override void Awake()
	{
		base.Awake();
		this.headMaskOriginY = this.headHolder.localPosition.y;
	}
	
	/// <summary>
	/// Each call adds another click listener, so it should run once per button.
	/// </summary>
	public void InitSpecial(QuestType questType)
	{
		this.Type = questType;
		this.SetBalloonText();

		Sprite head = null;
		switch (questType)
		{
			// CrashSupport, Trader, Inbox and Roulette take their red mark straight from the
			// quest's new flag.
			case QuestType.CrashSupport:
				head = this.heads.GetSprite(UnitsHeadsStorage.Head.radio);
				this.SetRedMark(SpecialQuestManager.Instance.CrashQuest.IsNew);
				this.SetCompleted(false);
				break;

			case QuestType.CoinsVideo:
			case QuestType.StaminaVideo:
				this.CommonVideoInit();
				break;

			// RateGame and DownloadDA always start out pending a completion animation.
			case QuestType.RateGame:
				head = this.heads.GetSprite(UnitsHeadsStorage.Head.bill);
				this.PrepareToAnimateAsCompleted();
				break;

			// DailyQuest only gets a head sprite; its mark and background are not set here.
			case QuestType.DailyQuest:
				head = this.heads.GetSprite(UnitsHeadsStorage.Head.bill);
				break;

			case QuestType.Trader:
				head = this.heads.GetSprite(UnitsHeadsStorage.Head.seller);
				this.SetRedMark(SellerManager.Instance.IsNew);
				this.SetCompleted(false);

				SellerManager.Instance.IsNewStateChanged += OnTraderIsNewStateChanded;
				break;

			case QuestType.DownloadDA:
				head = this.heads.GetSprite(UnitsHeadsStorage.Head.deadahead);
				this.PrepareToAnimateAsCompleted();
				break;

			case QuestType.Inbox:
				head = this.heads.GetSprite(UnitsHeadsStorage.Head.fuel);
				this.SetRedMark(SpecialQuestManager.Instance.Inbox.IsNew);
				this.SetCompleted(false);
				break;

			case QuestType.Roulette:
				head = this.heads.GetSprite(UnitsHeadsStorage.Head.spin);
				this.SetRedMark(SpecialQuestManager.Instance.RouletteQuest.IsNew);
				this.SetCompleted(false);
				break;

			// Types with no case here, such as TimeBoxes, Offers, ValuePack and WeeklyEvent,
			// throw. TimeBoxesQuestButton handles TimeBoxes.
			default:
				throw new InvalidOperationException("Init special quest with wrong type: " + questType);
		}

		// The head stays null for the video types, because CommonVideoInit sets their sprite.
		if (head != null)
		{
			this.SetHeadSprite(head);
		}

		this.Button.onClick.AddListener(this.OnSpecialQuestButtonClicked);
	}

	private void CommonVideoInit()
	{
		var videoQuest = SpecialQuestManager.Instance.GetVideoQuest(this.Type);
		videoQuest.Claimed += this.OnVideoQuestRewardClaimed;

		Sprite head = null;
		if (this.Type == QuestType.CoinsVideo)
		{
			head = this.heads.GetSprite(UnitsHeadsStorage.Head.coin);
		}
		else
		{
			head = this.heads.GetSprite(UnitsHeadsStorage.Head.fuel);
		}
		this.SetHeadSprite(head);

		// A reward waiting to be claimed takes precedence over the new flag: the button is set up
		// for the completion animation instead.
		if (videoQuest.IsWaitingForClaim)
		{
			this.PrepareToAnimateAsCompleted();
			return;
		}

		this.SetRedMark(videoQuest.IsNew);
		this.SetCompleted(false);
	}

	/// <summary>
	/// After a claim, the gold background goes back to green and the mark is cleared.
	/// </summary>
	private void OnVideoQuestRewardClaimed()
	{
		this.SetRedMark(false);
		this.SetCompleted(false);
	}

	private void SetQuestTap(QuestTap tap)
	{
		// For example, Green gives a normal sprite "quest_green" and a pressed sprite
		// "quest_green_tap". SpriteState is a struct, so it is copied, edited and assigned back.
		string name = "quest_" + tap.ToString().ToLowerInvariant();
		this.Button.image.sprite = this.questTapHolder.GetSprite(name);

		SpriteState ss = this.Button.spriteState;
		ss.pressedSprite = this.questTapHolder.GetSprite(name + "_tap");
		this.Button.spriteState = ss;
	}

	private void SetHeadSprite(Sprite head)
	{
		this.imageHead.sprite = head;
		// Resizes the image to the sprite's own pixel size, since the heads differ in size.
		this.imageHead.SetNativeSize();
	}

	public override void Unsubscribe()
	{
		// Only Trader and the video types subscribe in InitSpecial, so only they unsubscribe here.
		switch (this.Type)
		{
			case QuestType.Trader:
				SellerManager.Instance.IsNewStateChanged -= OnTraderIsNewStateChanded;
				break;

			case QuestType.CoinsVideo:
			case QuestType.StaminaVideo:
				SpecialQuestManager.Instance.GetVideoQuest(this.Type).Claimed -= this.OnVideoQuestRewardClaimed;
				break;
		}

		base.Unsubscribe();
	}

	public void OnPointerDown(PointerEventData data)
	{
		var pos = this.headHolder.localPosition;
		// A fixed 3 units below the rest position.
		pos.y = this.headMaskOriginY - 3f;
		this.headHolder.localPosition = pos;
	}

	public void OnPointerUp(PointerEventData data)
	{
		var pos = this.headHolder.localPosition;
		pos.y = this.headMaskOriginY;
		this.headHolder.localPosition = pos;
	}

	private void OnTraderIsNewStateChanded(bool isNew)
	{
		this.SetRedMark(isNew);
	}

	/// <summary>
	/// isCompleted matters only for CoinsVideo, StaminaVideo and DailyQuest, which turn gold when
	/// completed; other listed types ignore it. Offers, ValuePack and any unlisted type throw.
	/// </summary>
	public override void SetCompleted(bool isCompleted)
	{
		switch (this.Type)
		{
			case QuestType.CrashSupport:
			case QuestType.Inbox:
				this.SetQuestTap(QuestTap.Red);
				break;

			case QuestType.TimeBoxes:
			case QuestType.RateGame:
			case QuestType.Trader:
			case QuestType.DownloadDA:
			case QuestType.Roulette:
			case QuestType.WeeklyEvent:
				this.SetQuestTap(QuestTap.Green);
				break;

			case QuestType.CoinsVideo:
			case QuestType.StaminaVideo:
			case QuestType.DailyQuest:
				this.SetQuestTap(isCompleted ? QuestTap.Gold : QuestTap.Green);
				break;

			default:
				throw new InvalidOperationException("unexpected QuestType: " + this.Type);
		}
	}

	private void OnSpecialQuestButtonClicked()
	{
		switch (this.Type)
		{
			case QuestType.CoinsVideo:
			case QuestType.StaminaVideo:
				var videoQuest = SpecialQuestManager.Instance.GetVideoQuest(this.Type);
				// While a reward waits to be claimed, the red mark stays on as the completion cue;
				// the new state is removed either way.
				if (videoQuest.IsWaitingForClaim == false)
				{
					this.SetRedMark(false);
				}
				videoQuest.RemoveNewState();
				break;

			case QuestType.CrashSupport:
				SpecialQuestManager.Instance.CrashQuest.RemoveNewState();
				this.SetRedMark(false);
				break;

			case QuestType.RateGame:
				SpecialQuestManager.Instance.RateGameQuest.RemoveNewState();
				this.SetRedMark(false);
				break;

			case QuestType.DownloadDA:
				SpecialQuestManager.Instance.CrossPromoQuestDA.RemoveNewState();
				this.SetRedMark(false);
				break;

			case QuestType.Inbox:
				SpecialQuestManager.Instance.Inbox.RemoveNewState();
				this.SetRedMark(false);
				break;

			case QuestType.Roulette:
				SpecialQuestManager.Instance.RouletteQuest.RemoveNewState();
				this.SetRedMark(false);
				break;

			case QuestType.WeeklyEvent:
				SpecialQuestManager.Instance.WeeklyEventQuest.RemoveNewState();
				this.SetRedMark(false);
				break;
		}

		// Raised for every type, including those with no case above, such as DailyQuest and
		// Trader.
		RaiseButtonClicked();
	}
}
