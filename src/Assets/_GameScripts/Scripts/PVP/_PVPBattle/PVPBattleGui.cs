/*
 * Drives the screens of one PVP battle: the intro, the tap-to-start gate, the fight banner, the
 * win reward and the jump to the next battle. Awake loads the localized texts, builds a paused
 * fight-banner tween and wires the locker and next-battle buttons. ShowBattleStart then resets the
 * widgets. It either waits for the locker tap (the first room battle, or any non-room battle) or
 * starts the banner itself after a second. Blocked is set in ShowBattleStart and cleared only
 * inside the banner tween, raising BlockedSet each time. ShowBattleResult plays the reward and
 * reports back through its callback.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PVPBattleGui : MonoBehaviour
{
	/// <summary>
	/// Starts as an empty delegate, so the setter can invoke it with no null check even when
	/// nothing has subscribed.
	/// </summary>
	public event Action BlockedSet = delegate { };
	/// <summary>
	/// Each assignment raises BlockedSet, even when the value does not change.
	/// </summary>
	public bool Blocked
	{
		get { return internalBlocked; }
		set
		{
			internalBlocked = value;
			BlockedSet();
		}
	}

	[SerializeField] private RawImage fade;
	[SerializeField] private TextV2 leftPlayerNick;
	[SerializeField] private TextV2 rightPlayerNick;
	[SerializeField] private TextV2 fightText;
	[SerializeField] private TextV2 winsText;
	[SerializeField] private TextV2 promotionText;
	[SerializeField] private TextV2 tapToStartText;
	[SerializeField] private Button locker;
	[SerializeField] private Button buttonNextBattle;
	[SerializeField] private Image dogTag;
	[SerializeField] private CanvasGroup dogTagCanvasGroup;
	[SerializeField] private CanvasGroup dogTagIconCanvasGroup;
	[SerializeField] private MaterialGroupReplacer dogTagIconReplacer;
	[SerializeField] private FlyingMoneyExplosion flyingMoneyExplosionProt;

	private string fightTextTemplate = string.Empty;
	private string winsTextTemplate = string.Empty;
	private string promotionTextTemplate = string.Empty;
	private string noPromotionTextTemplate = string.Empty;

	private bool firstBattleBlocked;
	private bool alreadyDefeated;
	private int winsAmount;
	private int instaPromoteWins;
	private Sequence fightTextSequence;
	private int battleNumber;
	private bool internalBlocked;

	private void Awake()
	{
		fightTextTemplate = LocalizationManager.Instance.Get("gui.menu.battleGui.fight");
		winsTextTemplate = LocalizationManager.Instance.Get("gui.menu.battleGui.wins");
		promotionTextTemplate = LocalizationManager.Instance.Get("gui.menu.battleGui.promotion");
		noPromotionTextTemplate = LocalizationManager.Instance.Get("gui.menu.battleGui.noPromotion");
		tapToStartText.text = LocalizationManager.Instance.Get("gui.menu.battleGui.tapToStart");

		// The banner grows over 0.2 s, clears Blocked, holds for 0.6 s, then shrinks over 0.2 s.
		// It stays paused until the locker tap or the delayed call in ShowBattleStart starts it.
		fightTextSequence = DOTween.Sequence().Append(fightText.transform.DOScale(1, 0.2f)).AppendCallback(() => { Blocked = false; }).AppendInterval(0.6f).Append(fightText.transform.DOScale(0, 0.2f)).Pause();

		// Moves the next-battle button left by the right safe-area inset.
		int dogTagOffset = ScreenUtils.GetSafeAreaInsetForHUD(ScreenUtils.Edge.Right);
		buttonNextBattle.transform.SetLocalX(buttonNextBattle.transform.localPosition.x - dogTagOffset);

		buttonNextBattle.onClick.AddListener(() =>
		{
			// Disabled at once, so further taps during the fade do nothing.
			buttonNextBattle.interactable = false;
			GameController.Instance.PVPJudge.Dispose();
			GameController.Instance.FadeController.ShowFinalFade(() =>
			{
				GameController.Settings.PVPSettings.NextBattle(false);
				SceneSwitcher.Instance.ReloadScene();
			});
		});
		locker.onClick.AddListener(() =>
		{
			locker.gameObject.SetActive(false);
			// Only the first tap after a tap-to-start gate starts the battle; any other tap just
			// hides the locker.
			if (firstBattleBlocked)
			{
				firstBattleBlocked = false;
				fade.SetAlpha(0);
				tapToStartText.gameObject.SetActive(false);
				fightTextSequence.Play();
				PlayPVPMusic();
				SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PVPStartGong());

				if (GameController.Settings.PVPSettings.CurrentMode == PVPBattleSettings.BattleMode.Room)
				{
					// Shown only if another enemy follows: with 5 enemies, index 3 shows it and
					// index 4 hides it.
					buttonNextBattle.gameObject.SetActive(battleNumber < GameController.Settings.PVPSettings.Enemies.Count - 1);
					if (instaPromoteWins != -1)
						promotionText.gameObject.SetActive(true);
					winsText.gameObject.SetActive(true);
				}
			}
		});
	}

	private void Start()
	{
		// battleNumber is assigned only in room mode, so non-room battles always take this branch.
		if (battleNumber == 0)
			AudioPlayer.Instance.PlayMusic(AudioPlayer.MusicTrack.PVPStart, new AudioPlayer.FadeSettings(1f, 0, 1f));
	}

	private void OnDestroy()
	{
		AudioPlayer.Instance.StopMusic();
	}

	public void ShowBattleStart(string leftPlayerNick, string rightPlayerNick, int battleNumber, int winsAmount, int instaPromoteWins, bool alreadyDefeated)
	{
		this.instaPromoteWins = instaPromoteWins;

		this.leftPlayerNick.text = leftPlayerNick;
		this.rightPlayerNick.text = rightPlayerNick;

		fightText.text = fightTextTemplate;
		fightText.transform.localScale = Vector3.zero;
		dogTagCanvasGroup.alpha = 0;
		buttonNextBattle.gameObject.SetActive(false);

		this.alreadyDefeated = alreadyDefeated;
		dogTagIconCanvasGroup.alpha = alreadyDefeated ? 0 : 1;

		promotionText.gameObject.SetActive(true);
		winsText.gameObject.SetActive(false);

		// Stays set until the fight banner's callback clears it.
		Blocked = true;
		if (GameController.Settings.PVPSettings.CurrentMode == PVPBattleSettings.BattleMode.Room)
		{
			this.winsAmount = winsAmount;
			this.battleNumber = battleNumber;

			// The index is zero-based, so battleNumber 2 shows the template followed by " 3".
			fightText.text += string.Format(" {0}", battleNumber + 1);
			winsText.text = string.Format("{0}: {1}", winsTextTemplate, winsAmount);
			// Uses the promotion template when the enemy count reaches instaPromoteWins, e.g. 5
			// enemies and 3 wins; instaPromoteWins fills its {0}.
			promotionText.text = string.Format(GameController.Settings.PVPSettings.Enemies.Count >= instaPromoteWins ? promotionTextTemplate : noPromotionTextTemplate, instaPromoteWins);

			// The first room battle waits behind the dimmed fade for the locker tap, which starts
			// the music and the banner.
			if (battleNumber == 0)
			{
				firstBattleBlocked = true;
				tapToStartText.gameObject.SetActive(true);
				fade.SetAlpha(1);
				fade.DOFade(0.3f, 0.4f);
				promotionText.gameObject.SetActive(false);
			}
			else
			{
				PlayPVPMusic();

				buttonNextBattle.gameObject.SetActive(battleNumber < GameController.Settings.PVPSettings.Enemies.Count - 1);
				winsText.gameObject.SetActive(true);
				tapToStartText.gameObject.SetActive(false);
				if (instaPromoteWins == -1)
					promotionText.gameObject.SetActive(false);
				// Later battles skip the tap gate and start the banner after one second by nesting
				// the prepared sequence.
				this.CallAfter(1f, () => DOTween.Sequence().Append(fightTextSequence));
			}
		}
		else
		{
			// Outside room mode every battle waits for the tap, and battleNumber, winsAmount and
			// the wins text stay unchanged.
			firstBattleBlocked = true;
			tapToStartText.gameObject.SetActive(true);
			fade.SetAlpha(1);
			fade.DOFade(0.3f, 0.4f);
			buttonNextBattle.gameObject.SetActive(false);
			promotionText.gameObject.SetActive(false);
		}
	}

	public void ShowBattleResult(GameController.BattleStateEnum battleState, Action onComplete)
	{
		AudioPlayer.Instance.FadeMusic(new AudioPlayer.FadeSettings(1.5f, AudioPlayer.Instance.MusicVolume, 0.5f));
		buttonNextBattle.interactable = false;
		if (battleState == GameController.BattleStateEnum.LeftTeamWon)
		{
			// Shows the count including this win; winsAmount itself is not changed.
			winsText.text = string.Format("{0}: {1}", winsTextTemplate, winsAmount + 1);

			if (!alreadyDefeated)
			{
				this.CallAfter(1.5f, () =>
				{
					// Dims to 0.3 over 0.5 s. It then shows the dog tag at y −21 with the money
					// burst and the sound while the icon fades out. Next the tag drops to y 0 with
					// an elastic ease over 1 s, and only then is onComplete called.
					DOTween.Sequence().Append(fade.DOFade(0.3f, 0.5f)).AppendCallback(() =>
					{
						dogTagIconReplacer.enabled = true;
						dogTagCanvasGroup.alpha = 1;
						dogTag.rectTransform.anchoredPosition = new Vector2(0, -21);
						FlyingMoneyExplosion flyingMoneyExplosion = Instantiate(flyingMoneyExplosionProt, dogTagCanvasGroup.transform, false);
						// Sibling index 0 puts the burst first among the dog-tag group's children.
						flyingMoneyExplosion.transform.SetSiblingIndex(0);
						flyingMoneyExplosion.gameObject.SetActive(true);
						SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PVPReward());
					}).Join(dogTagIconCanvasGroup.DOFade(0, 0.1f)).Append(dogTag.rectTransform.DOAnchorPosY(0, 1f).SetEase(Ease.OutElastic)).AppendCallback(() => { onComplete(); });
				});
				// Returning here keeps onComplete from also being scheduled below.
				return;
			}
		}

		// Losses, and wins against an already defeated opponent, report after the same 1.5 s delay
		// with no reward.
		this.CallAfter(1.5f, () =>
		{
			onComplete();
		});
	}

	private void PlayPVPMusic()
	{
		AudioPlayer.Instance.PlayMusic(AudioPlayer.MusicTrack.PVP);
		// Started on GameController, so the switch back does not depend on this GUI staying alive.
		GameController.Instance.StartCoroutine(CoPlayAmbienceAfterPVPMusic());
	}

	private IEnumerator CoPlayAmbienceAfterPVPMusic()
	{
		// After this fixed delay the intro track returns with a 5 s fade-in.
		yield return new WaitForSeconds(33.72f);

		AudioPlayer.Instance.PlayMusic(AudioPlayer.MusicTrack.PVPStart, new AudioPlayer.FadeSettings(5, 0, 1));
	}
}
