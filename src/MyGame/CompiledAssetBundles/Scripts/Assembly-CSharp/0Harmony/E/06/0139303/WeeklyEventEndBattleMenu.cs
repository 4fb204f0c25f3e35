/*
 * Shows the weekly event's end-of-battle results. Awake fills in localized text and the event's
 * colors and sprites. Show sends this battle's kill count through the event manager and starts a
 * timed reveal animation. The OK and Retry buttons wait on two separate signals: the animation
 * sets a flag when it ends, and the manager's success or fail events set request flags.
 * CoShowButton polls until both kinds of signal are in, then shows one button. Retry sends the
 * results again, and once more than three sends have been made, OK is shown even after a failure.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class WeeklyEventEndBattleMenu : CommonMenu
{
    [SerializeField]
    private TextV2 levelText;

    [SerializeField]
    private TextV2 nickText;

    [SerializeField]
    private TextV2 bestText;

    [SerializeField]
    private Button buttonOk;

    [SerializeField]
    private Button retryButton;

    [SerializeField]
    private TextV2 buttonOkText;

    [SerializeField]
    private TextV2 bestPlace;

    [SerializeField]
    private CanvasGroup panel;

    [SerializeField]
    private RectTransform content;

    [SerializeField]
    private CanvasGroup headImage;

    [SerializeField]
    private Image fade;

    [SerializeField]
    private CanvasGroup buttonGroup;

    [SerializeField]
    private TextV2 retryButtonText;

    [SerializeField]
    private Animator requestIndicator;

    [SerializeField]
    private TextV2 missionNameText;

    [SerializeField]
    private TextV2 resultText;

    [SerializeField]
    private Image bestIcon;

    [SerializeField]
    private TextV2 attemptCompletedText;

    [SerializeField]
    private TextV2 personalGoal;

    [SerializeField]
    private TextV2 zombiesCounter;

    [SerializeField]
    private Image barFiller;

    [SerializeField]
    private RectTransform casePlace;

    [SerializeField]
    private PrefabInstance rewardPanelInstance;

    [SerializeField]
    private TextV2 rewardText;

    [SerializeField]
    private RectTransform rewardPanelPlace;

    [SerializeField]
    private Image icon;

    [SerializeField]
    private SpriteHolder eventIcons;

    [SerializeField]
    private Image[] prsnts;

    [SerializeField]
    private SpriteHolder presentIcons;

    [SerializeField]
    private Image head;

    [SerializeField]
    private Image blood;

    [SerializeField]
    private SpriteHolder heads;

    [SerializeField]
    private RectTransform bar;

    /// <summary>
    /// Used only by AnimateLogo to shake the content panel when the logo lands.
    /// </summary>
    private ShakeAnimation shakeAnim = new ShakeAnimation();

    /// <summary>
    /// A lazy LINQ query over the keys of the event's reward entries, so each Count(), ElementAt()
    /// or Last() call enumerates the source again. The presents in prsnts are matched to these
    /// thresholds by position.
    /// </summary>
    private IEnumerable<int> rewardStages;

    /// <summary>
    /// The largest kill threshold, which fills the whole 320-unit bar and sets where presents sit
    /// along it.
    /// </summary>
    private int maxKills;

    private RewardPanel rewardPanel;

    private const float CommonAnimationDuration = 0.6f;

    private const float CommonAnimationPauseDuration = 0.8f;

    private const int TriesToSendPostRequest = 3;

    private const float SingleNumberAnimationDuration = 0.4f;

    private const int RewardsCount = 5;

    /// <summary>
    /// One flag per present, so each "done" sprite is set once even though the counter tween calls
    /// RefreshBarFiller on many frames.
    /// </summary>
    private bool[] didSetDoneSprite = new bool[RewardsCount];

    /// <summary>
    /// Set by the fail event and cleared by CoShowButton after it shows Retry, so the next send
    /// needs a new response.
    /// </summary>
    private bool canShowRetryButtonFromRequest;

    private bool canShowOkButtonFromRequest;

    /// <summary>
    /// Set once at the end of CoAnimations and never cleared, so the buttons of later retries wait
    /// only for a response.
    /// </summary>
    private bool canShowButtonsFromAnimationTime;

    /// <summary>
    /// Counts every send, including the automatic one from Show, and is compared against
    /// TriesToSendPostRequest in CoShowButton.
    /// </summary>
    private int postRequestsSended;

    protected override void Awake()
    {
        base.Awake();
        buttonOk.onClick.AddListener(OnOkButtonClicked);
        retryButton.onClick.AddListener(OnRetryButtonClicked);
        buttonOkText.text = LocalizationManager.Instance.Get("gui.btn.ok");
        levelText.text = RankStorage.Instance.PlayerLevel.ToString();
        bestPlace.text = LocalizationManager.Instance.Get("weeklyevent.menu.best");
        retryButtonText.text = LocalizationManager.Instance.Get("gui.btn.retry");
        resultText.text = LocalizationManager.Instance.Get("weeklyevent.endBattleMenu.result");
        attemptCompletedText.text = LocalizationManager.Instance.Get("weeklyevent.endBattleMenu.attemptCompleted");
        // The goal shown is the highest reward threshold, the same value as maxKills.
        personalGoal.text = string.Format("{0}: {1}", LocalizationManager.Instance.Get("weeklyevent.endBattleMenu.personalGoal"),
            PersonalWeeklyEventRewardsMgr.Instance.Rewards[WeeklyEventManager.Instance.EventData.EventType].Max(x => x.Key));
        rewardText.text = LocalizationManager.Instance.Get("quest.reward");
        bestText.color = Colors.WeeklyEventColors[WeeklyEventManager.Instance.EventData.EventType];
        zombiesCounter.color = Colors.WeeklyEventColors[WeeklyEventManager.Instance.EventData.EventType];
        icon.sprite = eventIcons.GetSprite(WeeklyEventManager.Instance.ItsTimeToHalloween() ? "halloween" : "common");
        icon.SetNativeSize();
        head.sprite = heads.GetSprite(WeeklyEventManager.Instance.EventData.EventType + "_banner");
        blood.color = Colors.WeeklyEventMenuBloodColors[WeeklyEventManager.Instance.EventData.EventType];
        missionNameText.text = LocalizationManager.Instance.Get(string.Format("weeklyevent.menu.{0}", WeeklyEventManager.Instance.EventData.EventType));
        missionNameText.color = Colors.WeeklyEventColors[WeeklyEventManager.Instance.EventData.EventType];
        personalGoal.color = Colors.WeeklyEventColors[WeeklyEventManager.Instance.EventData.EventType];
        // During the Xmas period the goal text and progress bar are hidden, and the mission name
        // gets a red outline.
        if (WeeklyEventManager.Instance.ItsTimeToXmas())
        {
            personalGoal.gameObject.SetActive(false);
            bar.gameObject.SetActive(false);
            OutlineV2 outline = missionNameText.GetComponent<OutlineV2>();
            outline.EffectColor = new Color32(198, 9, 9, 255);
        }
        rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();
        // These handlers are on the singleton manager and are removed in OnDestroy, so the manager
        // stops calling into this menu once it is destroyed.
        WeeklyEventManager.Instance.StartWaitingIndicator += WeeklyEventManager_StartWaitingIndicator;
        WeeklyEventManager.Instance.ResultsSuccessfullySent += WeeklyEventManager_ResultsSuccessfullySent;
        WeeklyEventManager.Instance.ResultsSendFail += WeeklyEventManager_ResultsSendFail;
        rewardStages = PersonalWeeklyEventRewardsMgr.Instance.Rewards[WeeklyEventManager.Instance.EventData.EventType].Select(x => x.Key);
        maxKills = rewardStages.Max();
        // During Halloween the presents replace the case and are spread along the bar at threshold
        // / maxKills × 320. For example, thresholds 100 and 500 with a max of 500 put presents at
        // 64 and 320.
        if (WeeklyEventManager.Instance.ItsTimeToHalloween())
        {
            foreach (Image p in prsnts)
            {
                p.gameObject.SetActive(true);
            }
            casePlace.gameObject.SetActive(false);
            prsnts[prsnts.Length - 1].transform.SetAnchoredPosX(320f);
            for (int i = 0; i < rewardStages.Count(); i++)
            {
                float relativeValue = (float)rewardStages.ElementAt(i) / maxKills;
                prsnts[i].transform.SetAnchoredPosX(relativeValue * 320f);
            }
        }
    }

    private void WeeklyEventManager_StartWaitingIndicator()
    {
        requestIndicator.Play(ClipData.HashGreen);
    }

    private void OnDestroy()
    {
        WeeklyEventManager.Instance.StartWaitingIndicator -= WeeklyEventManager_StartWaitingIndicator;
        WeeklyEventManager.Instance.ResultsSuccessfullySent -= WeeklyEventManager_ResultsSuccessfullySent;
        WeeklyEventManager.Instance.ResultsSendFail -= WeeklyEventManager_ResultsSendFail;
    }

    /// <summary>
    /// Lets CoShowButton offer Retry and returns the request indicator to idle.
    /// </summary>
    private void WeeklyEventManager_ResultsSendFail()
    {
        canShowRetryButtonFromRequest = true;
        requestIndicator.Play(ClipData.HashIdle);
    }

    /// <summary>
    /// Lets CoShowButton offer OK and returns the request indicator to idle.
    /// </summary>
    private void WeeklyEventManager_ResultsSuccessfullySent()
    {
        canShowOkButtonFromRequest = true;
        requestIndicator.Play(ClipData.HashIdle);
    }

    /// <summary>
    /// Asks for the leaderboard menu before leaving the battle, so that menu is what opens next.
    /// </summary>
    private void OnOkButtonClicked()
    {
        MapLoader.RequestMenu(MapLoader.RequestedMenu.LeaderboardMenu);
        GameController.Instance.ExitFromBattle(false, true);
    }

    private void OnRetryButtonClicked()
    {
        SendPost();
    }

    /// <summary>
    /// Records a mission loss on every send, retries included. The buttons are hidden and a new
    /// CoShowButton is started before the request goes out, so the response decides which button
    /// comes back.
    /// </summary>
    private void SendPost()
    {
        MissionsStorage.Instance.AddMissionLoss(WeeklyEventManager.Instance.EventData.MissionID);
        DeactivateButtons();
        postRequestsSended++;
        StartCoroutine(CoShowButton());
        WeeklyEventManager.Instance.SendEventBattleResults(MenuManager.Instance.ZombiesCounter.ZombiesKilled);
    }

    /// <summary>
    /// Runs the first send right away, so the request can run while the reveal animation plays.
    /// </summary>
    public override void Show()
    {
        base.Show();
        string lastBestPlayerName = WeeklyEventManager.Instance.OnStartEventBattleLocalPlayerAlias;
        nickText.text = (string.IsNullOrEmpty(lastBestPlayerName)) ? "???" : lastBestPlayerName;
        if (!WeeklyEventManager.Instance.ItsTimeToHalloween())
        {
            // The case is shown while the stored total is below maxKills or missing. For example,
            // with a max of 500, a total of 480 shows it and a total of 500 hides it.
            casePlace.gameObject.SetActive(WeeklyEventManager.Instance.StartMe == null || (WeeklyEventManager.Instance.StartMe.Total ?? 0) < maxKills);
        }
        rewardPanelPlace.gameObject.SetActive(GameController.Instance.EventGotItemsCounter.Items.Count > 0);
        SendPost();
        rewardPanel.Set(new QuestReward(), false, false);
        // The box count is the sum of the item counts collected during the event battle.
        rewardPanel.SetBoxes(GameController.Instance.EventGotItemsCounter.Items.Sum(x => x.Value), true);
        rewardPanel.ToggleInfoClicked += RewardPanel_ToggleInfoClicked;
        HideElements();
        StartCoroutine(CoAnimations());
    }

    /// <summary>
    /// Opens PutItemMenu with its arrow at the toggle's right edge. The toggle's world position is
    /// converted into the menu's local space, and half the toggle's width is added.
    /// </summary>
    private void RewardPanel_ToggleInfoClicked(Toggle toggle)
    {
        if (rewardPanel == null)
        {
            throw new Exception("ToggleBoxesClicked, but reward panel = null at VictoryMenu");
        }
        MenuManager.Instance.Present<PutItemMenu>(m =>
        {
            RectTransform toggleRect = (RectTransform)toggle.transform;
            Vector3 arrowPosFromMenu = m.transform.InverseTransformPoint(toggle.transform.position) + new Vector3(toggleRect.sizeDelta.x / 2, 0, 0);
            PutItemMenuOptions putItemMenuOptions = new PutItemMenuOptions();
            putItemMenuOptions.SetItems(GameController.Instance.EventGotItemsCounter.Items, m.ItemsHolder);
            putItemMenuOptions.ArrowPosition = arrowPosFromMenu;
            m.Init(putItemMenuOptions);
            m.MenuClosed += OnBoxesInfoMenuClosed;
        }, MenuManager.PresentMenuOptions.None);
    }

    /// <summary>
    /// Unsubscribes from this menu instance and switches the reward panel's info toggle back off.
    /// </summary>
    private void OnBoxesInfoMenuClosed(CommonMenu menu, CommonMenu.CloseOptions options)
    {
        PutItemMenu putItemMenu = (PutItemMenu)menu;
        putItemMenu.MenuClosed -= OnBoxesInfoMenuClosed;
        rewardPanel.ToggleInfo.isOn = false;
    }

    /// <summary>
    /// Presents are left visible during Halloween because Awake turned them on to take the case's
    /// place.
    /// </summary>
    private void HideElements()
    {
        panel.alpha = 0;
        buttonOk.gameObject.SetActive(false);
        retryButton.gameObject.SetActive(false);
        headImage.gameObject.SetActive(false);
        bestIcon.gameObject.SetActive(false);
        if (!WeeklyEventManager.Instance.ItsTimeToHalloween())
        {
            foreach (Image prsnt in prsnts)
            {
                prsnt.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The bar width is 320 × kills / maxKills, clamped to 0–320. For example, with a max of 500,
    /// 250 kills give 160 and 700 kills give 448, clamped to 320. During Halloween, each present
    /// except the last gets "common_done" once its threshold is reached. The last present uses
    /// index RewardsCount - 1 and the last threshold, and gets "global_done".
    /// </summary>
    private void RefreshBarFiller(float kills)
    {
        float relativeKills = kills / maxKills;
        if (WeeklyEventManager.Instance.ItsTimeToHalloween())
        {
            for (int i = 0; i < rewardStages.Count() - 1; i++)
            {
                if(!didSetDoneSprite[i] && rewardStages.ElementAt(i) <= kills)
                {
                    prsnts[i].sprite = presentIcons.GetSprite("common_done");
                    didSetDoneSprite[i] = true;
                }
            }
            if (!didSetDoneSprite[RewardsCount - 1] && rewardStages.Last() <= kills)
            {
                prsnts[RewardsCount - 1].sprite = presentIcons.GetSprite("global_done");
                didSetDoneSprite[RewardsCount - 1] = true;
            }
        }
        
        Vector2 newbarFillerSize = new Vector2(320 * relativeKills, 0);
        if (newbarFillerSize.x < 0)
        {
            newbarFillerSize.x = 0;
        }
        if (newbarFillerSize.x > 320)
        {
            newbarFillerSize.x = 320;
        }
        barFiller.rectTransform.sizeDelta = newbarFillerSize;
    }

    /// <summary>
    /// In order: fade to 0.7 and show the stored total on the bar, pause, logo, pause, panel
    /// fade-in, pause, then count up. The count-up and its extra pause happen only when this battle
    /// has kills. Its end sets the flag that CoShowButton waits for.
    /// </summary>
    private IEnumerator CoAnimations()
    {
        fade.color = new Color(0, 0, 0, 0);
        fade.DOFade(0.7f, CommonAnimationDuration);
        zombiesCounter.text = (WeeklyEventManager.Instance.StartMe?.Total ?? 0).ToString();
        // Parsing the text just set passes the same stored total to the bar.
        RefreshBarFiller(Convert.ToInt32(zombiesCounter.text));
        yield return new WaitForSeconds(CommonAnimationPauseDuration);
        AnimateLogo();
        yield return new WaitForSeconds(CommonAnimationPauseDuration);
        panel.gameObject.SetActive(true);
        panel.DOFade(1, CommonAnimationDuration);
        yield return new WaitForSeconds(CommonAnimationPauseDuration);
        int kills = MenuManager.Instance.ZombiesCounter.ZombiesKilled;
        // The best icon shows only when this battle's kills are strictly more than the stored
        // best. A missing record counts as 0.
        bool isBest = kills > (WeeklyEventManager.Instance.StartMe?.Best ?? 0);
        if (isBest)
        {
            bestIcon.gameObject.SetActive(true);
        }
        if (kills > 0)
        {
            PlayRewardMenuCountingSound(kills);
            // The getter parses the text currently shown, so bestText must hold an integer string,
            // or Convert.ToInt32 throws a FormatException.
            DOTween.To(() => { return Convert.ToInt32(bestText.text); }, x => bestText.text = x.ToString(), kills, CommonAnimationDuration);
            // Counts from the stored total up to total plus this battle's kills, and redraws the
            // bar on each step. For example, a total of 300 and 50 kills count from 300 to 350.
            DOTween.To(() => { return Convert.ToInt32(zombiesCounter.text); }, x =>
            {
                RefreshBarFiller(x);
                zombiesCounter.text = x.ToString();
            }, kills
            + (WeeklyEventManager.Instance.StartMe?.Total ?? 0),
            CommonAnimationDuration);
            yield return new WaitForSeconds(CommonAnimationPauseDuration);
        }
        canShowButtonsFromAnimationTime = true;
        buttonGroup.alpha = 0;
        buttonGroup.DOFade(1, CommonAnimationDuration);
    }

    private void PlayRewardMenuCountingSound(int amount)
    {
        // Ticks are capped at RewardsCount, so 3 kills give 3 ticks and 40 kills give 5. The
        // coroutine runs on Game.Instance, so disabling or destroying this menu does not stop it.
        Game.Instance.StartCoroutine(CoPlayRewardMenuCounting(amount > RewardsCount ? RewardsCount : amount));
    }

    /// <summary>
    /// The ticks share 0.4 seconds, so 5 ticks play 0.08 s apart.
    /// </summary>
    private IEnumerator CoPlayRewardMenuCounting(int count)
    {
        for (int i = 0; i < count; i++)
        {
            SoundManager.Instance.TryPlayOn<SoundsCommon>(m => m.PlayRewardMenuCounting());
            yield return new WaitForSeconds(SingleNumberAnimationDuration / count);
        }
    }

    /// <summary>
    /// Waits until the animation has finished and at least one response flag is set. It clears only
    /// the flag it acts on.
    /// </summary>
    private IEnumerator CoShowButton()
    {
        while (!canShowButtonsFromAnimationTime || (!canShowRetryButtonFromRequest && !canShowOkButtonFromRequest))
        {
            yield return null;
        }
        // OK wins on success, or once more than three sends have been made. For example, if the
        // fourth send fails, OK is shown instead of Retry.
        if (canShowOkButtonFromRequest || postRequestsSended > TriesToSendPostRequest)
        {
            buttonOk.gameObject.SetActive(true);
            retryButton.gameObject.SetActive(false);
            canShowOkButtonFromRequest = false;
            yield break;
        }
        retryButton.gameObject.SetActive(true);
        buttonOk.gameObject.SetActive(false);
        canShowRetryButtonFromRequest = false;
    }

    private void DeactivateButtons()
    {
        buttonOk.gameObject.SetActive(false);
        retryButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// The logo starts at scale 6 and shrinks to 0.8 in 0.2 s (the scale reuses the pause
    /// constant's value), then settles to 1 in 0.1 s. At 0.2 s, when it lands, both the content
    /// panel and the camera shake.
    /// </summary>
    private void AnimateLogo()
    {
        headImage.gameObject.SetActive(true);
        headImage.transform.localScale = new Vector3(6, 6, 1);
        DOTween.Sequence().Append(
            headImage.transform.DOScale(
                new Vector3(CommonAnimationPauseDuration, CommonAnimationPauseDuration, 1), 0.2f).SetEase(Ease.OutSine)).Append(
                headImage.transform.DOScale(new Vector3(1, 1, 1), 0.1f).SetEase(Ease.Linear)).
            InsertCallback(0.2f, () =>
            {
                shakeAnim.Shake(content, content.localPosition);
                GameController.Instance.CameraController.ShakeOnBulletShot();
            }
            );
    }
}
