/*
 * Presents the end of a PvP battle, either a one-on-one user fight or a room fight against several
 * rivals. Awake loads the localized labels and text templates once. Each init method picks a
 * branch, hides panels, gives any reward at once and reports the result to PVPManager. DOTween
 * sequences then reveal the elements and finally the OK button, which exits the battle. The
 * cancellation token goes to the user-fight report and is flagged in OnDestroy.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class EndPVPBattleMenu : CommonMenu
{
	[SerializeField]
	private TextV2 mainText;

	[SerializeField]
	private TextV2 dogTagsAmountText;

	[SerializeField]
	private TextV2 rewardText;

	[SerializeField]
	private TextV2 defeateText;

	[SerializeField]
	private TextV2 buttonOkText;

	[SerializeField]
	private RectTransform dogTagPlace;

	[SerializeField]
	private PrefabInstance rewardPanelInstance;

	[SerializeField]
	private Button buttonOk;

	[SerializeField]
	private RawImage fade;

	[SerializeField]
	private CanvasGroup panelReward;

	private RewardPanel rewardPanel;

	private string victoryTextTemplate = string.Empty;

	private string loserTextTemplate = string.Empty;

	private string winsTextTemplate = string.Empty;

	/// <summary>
	/// Handed to PVPManager.EndFightUser; OnDestroy sets its Cancel flag and drops the reference.
	/// </summary>
	private PVPManager.CancellationToken token = new PVPManager.CancellationToken();

	protected override void Awake()
	{
		base.Awake();
		rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();
		buttonOk.onClick.AddListener(OnButtonOkClicked);
		rewardText.text = LocalizationManager.Instance.Get("gui.menu.pvp.endBattle.Reward");
		defeateText.text = LocalizationManager.Instance.Get("gui.menu.pvp.endBattle.Defeat");
		buttonOkText.text = LocalizationManager.Instance.Get("gui.menu.pvp.endBatte.Ok");
		victoryTextTemplate = LocalizationManager.Instance.Get("gui.menu.pvp.endBattle.Victory");
		loserTextTemplate = LocalizationManager.Instance.Get("gui.menu.pvp.endBattle.Loser");
		winsTextTemplate = LocalizationManager.Instance.Get("gui.menu.pvp.endBattle.Wins");
	}

	private void OnDestroy()
	{
		token.Cancel = true;
		token = null;
	}

	/// <summary>
	/// Only LeftTeamWon takes the victory branch; every other battle state takes the loss branch.
	/// </summary>
	public void UserFightInit(GameController.BattleStateEnum battleState, int league)
	{
		if (battleState == GameController.BattleStateEnum.LeftTeamWon)
		{
			SoundManager.Instance.TryPlayOn(delegate(SoundsBattle m)
			{
				m.Star();
			});
			defeateText.gameObject.SetActive(false);
			rewardText.gameObject.SetActive(false);
			rewardPanelInstance.gameObject.SetActive(false);
			panelReward.alpha = 0f;
			buttonOk.gameObject.SetActive(false);
			mainText.text = string.Format("{0}!", victoryTextTemplate);
			// A user-fight win always shows exactly one dog tag.
			dogTagsAmountText.text = "1";
			QuestReward reward = PVPRewards.Instance.GetReward(PVPRewards.RewardType.EndBattleReward, league);
			// The reward is granted before any animation runs, so it is kept even if the menu
			// closes early.
			reward.Give();
			rewardPanel.Set(reward, true);
			// The fight is reported against the first enemy's UserId only, with an empty
			// completion callback.
			PVPManager.Instance.EndFightUser(GameController.Settings.PVPSettings.Enemies[0].UserId, token, delegate
			{
			});
			// Timeline: after 1s the reward text and panel appear while the panel fades in over
			// 0.2s (Join starts at the callback), and 0.5s after that fade ends, at 1.7s, the OK
			// button shows.
			DG.Tweening.DOTween.Sequence().AppendInterval(1f).AppendCallback(delegate
			{
				rewardText.gameObject.SetActive(true);
				rewardPanelInstance.gameObject.SetActive(true);
				rewardPanel.AnimateNumbers();
			}).Join(panelReward.DOFade(1f, 0.2f))
				.AppendInterval(0.5f)
				.AppendCallback(delegate
				{
					buttonOk.gameObject.SetActive(true);
				});
		}
		else
		{
			SoundManager.Instance.TryPlayOn(delegate(SoundsBattle m)
			{
				m.PlayBattleLose();
			});
			mainText.gameObject.SetActive(false);
			rewardText.gameObject.SetActive(false);
			rewardPanelInstance.gameObject.SetActive(false);
			panelReward.alpha = 0f;
			buttonOk.gameObject.SetActive(false);
			dogTagPlace.gameObject.SetActive(false);
			// A loss shows only the OK button, after 1s.
			DG.Tweening.DOTween.Sequence().AppendInterval(1f).AppendCallback(delegate
			{
				buttonOk.gameObject.SetActive(true);
			});
		}
	}

	public void RoomFightInit(List<string> oldDefeated, List<string> newDefeated, bool lastRivalDefeated, int league)
	{
		// num counts defeated rivals that are not in oldDefeated. For example, old {a} and new {a,
		// b, c} give 2, and a repeated new name counts twice.
		int num = 0;
		foreach (string item in newDefeated)
		{
			if (!oldDefeated.Contains(item))
			{
				num++;
			}
		}
		// When the last rival is defeated the fade starts at alpha 153/255 = 0.6, which is already
		// the DOFade target below, so no darkening is visible; otherwise it darkens from clear.
		fade.color = new Color32(0, 0, 0, (byte)(lastRivalDefeated ? 153 : 0));
		// Three outcomes follow: no defeats is a loss, defeats with none new show the win count
		// with no reward, and new defeats earn one reward each.
		if (newDefeated.Count == 0)
		{
			dogTagPlace.gameObject.SetActive(false);
			mainText.gameObject.SetActive(false);
			rewardText.gameObject.SetActive(false);
			rewardPanelInstance.gameObject.SetActive(false);
			panelReward.alpha = 0f;
			buttonOk.gameObject.SetActive(false);
			// The loser text is set now but stays hidden until the 0.6s fade completes.
			defeateText.text = loserTextTemplate;
			defeateText.gameObject.SetActive(false);
			DG.Tweening.DOTween.Sequence().Append(fade.DOFade(0.6f, 0.6f)).AppendCallback(delegate
			{
				defeateText.gameObject.SetActive(true);
				SoundManager.Instance.TryPlayOn(delegate(SoundsBattle m)
				{
					m.PlayBattleLose();
				});
			})
				.AppendInterval(1f)
				.AppendCallback(delegate
				{
					buttonOk.gameObject.SetActive(true);
				});
		}
		else if (num == 0)
		{
			dogTagPlace.gameObject.SetActive(false);
			defeateText.gameObject.SetActive(false);
			rewardText.gameObject.SetActive(false);
			rewardPanelInstance.gameObject.SetActive(false);
			panelReward.alpha = 0f;
			buttonOk.gameObject.SetActive(false);
			mainText.gameObject.SetActive(false);
			// The count shown is every rival in newDefeated, not only the new ones.
			mainText.text = string.Format("{0}: {1}", winsTextTemplate, newDefeated.Count);
			PVPManager.Instance.EndFightRoom(newDefeated.ToArray());
			DG.Tweening.DOTween.Sequence().Append(fade.DOFade(0.6f, 0.6f)).AppendCallback(delegate
			{
				mainText.gameObject.SetActive(true);
				SoundManager.Instance.TryPlayOn(delegate(SoundsBattle m)
				{
					m.PVPStarWithoutWin();
				});
			})
				.AppendInterval(1f)
				.AppendCallback(delegate
				{
					buttonOk.gameObject.SetActive(true);
				});
		}
		else
		{
			defeateText.gameObject.SetActive(false);
			rewardText.gameObject.SetActive(false);
			rewardPanelInstance.gameObject.SetActive(false);
			panelReward.alpha = 0f;
			buttonOk.gameObject.SetActive(false);
			mainText.gameObject.SetActive(false);
			mainText.text = string.Format("{0}: {1}", winsTextTemplate, newDefeated.Count);
			dogTagsAmountText.text = num.ToString();
			dogTagPlace.gameObject.SetActive(false);
			// The rewards are summed and given once; num = 3 fetches three EndBattleReward values
			// for the league and adds them together.
			QuestReward questReward = new QuestReward();
			for (int i = 0; i < num; i++)
			{
				QuestReward reward = PVPRewards.Instance.GetReward(PVPRewards.RewardType.EndBattleReward, league);
				questReward += reward;
			}
			questReward.Give();
			rewardPanel.Set(questReward, true);
			PVPManager.Instance.EndFightRoom(newDefeated.ToArray());
			// Timeline: fade from 0 to 0.6s, dog tags and main text at 0.6s, reward panel at 1.6s
			// with a 0.2s fade, OK button at 2.3s.
			DG.Tweening.Sequence sequence = DG.Tweening.DOTween.Sequence().Append(fade.DOFade(0.6f, 0.6f)).AppendCallback(delegate
			{
				dogTagPlace.gameObject.SetActive(true);
				mainText.gameObject.SetActive(true);
			})
				.AppendInterval(1f)
				.AppendCallback(delegate
				{
					rewardText.gameObject.SetActive(true);
					rewardPanelInstance.gameObject.SetActive(true);
					rewardPanel.AnimateNumbers();
				})
				.Join(panelReward.DOFade(1f, 0.2f))
				.AppendInterval(0.5f)
				.AppendCallback(delegate
				{
					buttonOk.gameObject.SetActive(true);
				});
			// InsertCallback uses absolute time, so the star sound plays at 0.4s, during the fade.
			sequence.InsertCallback(0.4f, delegate
			{
				SoundManager.Instance.TryPlayOn(delegate(SoundsBattle m)
				{
					m.Star();
				});
			});
		}
	}

	private void OnButtonOkClicked()
	{
		GameController.Instance.ExitFromBattle(false, true, null);
	}
}
