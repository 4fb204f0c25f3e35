/*
 * Battle button that queues newly met creature types and, on each click, shows a NewUnitFotoMenu
 * for the next one while the battle is paused. CheckShowingState alone decides visibility. The
 * button slides in and then shakes in a loop only while units are queued, the tutorial UI is
 * inactive, the battle is in progress and the final wave has not begun; otherwise it slides out.
 * The red badge shows the queue length whenever the queue is non-empty. Final-wave, battle-end and
 * tutorial events, and the menu's HideFinished, each run that check again.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NewUnitBattleButton : MonoBehaviour
{
	/// <summary>
	/// Seconds of stillness appended after each shake in the looping sequence.
	/// </summary>
	private const float ShakePause = 2f;

	#region Prefabs
	[SerializeField]
	private RedNotification redNotificationPrefab;
	#endregion

	private Button button;
	private QuestAnimation questAnimation;
	private RedNotification redNotification;
	private List<CreatureTemplate.CreatureType> unitsToPresent;
	private Sequence sequenceShake;
	private Sequence sequenceAppear;
	private Sequence sequenceDisappear;
	/// <summary>
	/// Ensures the HideFinished handler is attached only once, however many times the menu is
	/// shown.
	/// </summary>
	private bool subscribedOnClose;
	private NewUnitFotoMenu menu;
	/// <summary>
	/// The visibility last applied. CheckShowingState compares against it, so Appear or Disappear
	/// runs only when visibility changes.
	/// </summary>
	private bool nowShowing;

	private bool HaveUnits
	{
		get
		{
			return unitsToPresent.Count > 0;
		}
	}

	private void Awake()
	{
		button = gameObject.GetComponent<Button>();
		button.onClick.AddListener(OnButtonClick);

		questAnimation = gameObject.AddComponent<QuestAnimation>();
		questAnimation.Init(true);

		redNotification = Instantiate(redNotificationPrefab);
		redNotification.Attach(gameObject, 38f, 33f);

		unitsToPresent = new List<CreatureTemplate.CreatureType>();

		Events.Instance.FinalWaveBegin += OnFinalWave;
		GameController.Instance.BattleEnded += OnBattleEnded;
		Events.Instance.TutorialUIActiveChanged += OnTutorialUIActiveChanged;

		// Starts off-screen to the left so the first Appear slides in.
		questAnimation.SetInitialPosition(true, true);
		questAnimation.HideToLeftImmediate();
	}

	public void AddUnitToPresent(CreatureTemplate.CreatureType creature)
	{
		unitsToPresent.Add(creature);
		CheckShowingState();
	}

	private void CheckShowingState()
	{
		bool haveToShow =
			HaveUnits &&
			!TutorialManager.IsTutorialUIActive &&
			GameController.Instance.BattleState == GameController.BattleStateEnum.InProgress &&
			!GameController.Instance.WasFinalWave;

		// The badge count updates on every check, even when visibility does not change.
		redNotification.Text = unitsToPresent.Count.ToString();
		redNotification.gameObject.SetActive(HaveUnits);

		// No change in visibility means no animation is restarted.
		if (nowShowing && haveToShow)
		{
			return;
		}

		if (!nowShowing && !haveToShow)
		{
			return;
		}

		nowShowing = haveToShow;

		if (haveToShow)
		{
			Appear();
		}
		else
		{
			Disappear();
		}
	}

	private void KillAllSequences()
	{
		TweenUtils.KillAndNull(ref sequenceAppear);
		TweenUtils.KillAndNull(ref sequenceShake);
		TweenUtils.KillAndNull(ref sequenceDisappear);
	}

	private void Appear()
	{
		KillAllSequences();

		// SetUpdate(true) makes the slide ignore Unity's time scale, unlike the shake below, which
		// runs on scaled time.
		sequenceAppear = questAnimation
			.CreateSequenceAppear()
			.SetUpdate(true)
			.OnComplete(StartShake)
			.OnKill(() => sequenceAppear = null)
			.Play();
	}

	private void StartShake()
	{
		KillAllSequences();

		sequenceShake = questAnimation
			.CreateSequenceShake()
			.SetUpdate(false)
			.SetLoops(-1)
			.AppendInterval(ShakePause)
			.OnKill(() => sequenceShake = null)
			.Play();
	}

	private void Disappear()
	{
		KillAllSequences();

		sequenceDisappear = questAnimation
			.CreateSequenceDisappear()
			.SetUpdate(true)
			.OnKill(() => sequenceDisappear = null)
			.Play();
	}

	private void OnButtonClick()
	{
		ShowMenuForNextUnit();
	}

	/// <summary>
	/// When the menu for the last queued unit closes, the battle resumes and ShowMenuForNextUnit
	/// returns early because the queue is empty. Otherwise the next unit's menu opens at once and
	/// the battle stays paused.
	/// </summary>
	private void OnMenuHideFinished(CommonMenu menu)
	{
		if (HaveUnits == false)
		{            
			GameController.Instance.IsBattlePaused = false;
		}

		ShowMenuForNextUnit();
	}

	/// <summary>
	/// Dequeues only while the button is visible. With 2 units queued, a click removes the first,
	/// the badge drops to 1 and the menu opens for it. With 1 queued, removing it makes the second
	/// check hide the button, but the menu still opens.
	/// </summary>
	private void ShowMenuForNextUnit()
	{
		this.CheckShowingState();
		if (nowShowing == false)
		{
			return;
		}

		CreatureTemplate.CreatureType type = unitsToPresent[0];
		unitsToPresent.RemoveAt(0);
		this.CheckShowingState();
		if (menu == null)
		{
			menu = MenuManager.Instance.GetMenu<NewUnitFotoMenu>();
		}

		menu.Init(type);
		if (!subscribedOnClose)
		{
			subscribedOnClose = true;
			menu.HideFinished += OnMenuHideFinished;
		}

		// The pause stays on across consecutive menus; only OnMenuHideFinished with an empty queue
		// clears it.
		if (!GameController.Instance.IsBattlePaused)
		{
			GameController.Instance.IsBattlePaused = true;
		}

		MenuManager.Instance.Present<NewUnitFotoMenu>();
	}

	private void OnFinalWave()
	{
		CheckShowingState();
	}

	private void OnBattleEnded()
	{
		CheckShowingState();
	}

	private void OnTutorialUIActiveChanged()
	{
		CheckShowingState();
	}

	private void OnDestroy()
	{
		KillAllSequences();

		Events.Instance.FinalWaveBegin -= OnFinalWave;

		if (GameController.Instance != null)
		{
			GameController.Instance.BattleEnded -= OnBattleEnded;
		}

		Events.Instance.TutorialUIActiveChanged -= OnTutorialUIActiveChanged;

		// The menu handler is removed only if it was attached.
		if (menu != null && subscribedOnClose)
		{
			menu.HideFinished -= OnMenuHideFinished;
		}
	}
}
