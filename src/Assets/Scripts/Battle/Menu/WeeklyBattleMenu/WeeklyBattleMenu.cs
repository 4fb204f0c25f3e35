/*
 * Shows the end-of-battle summary for a weekly event. It sends the battle score, animates the
 * pre-battle score counting up to the new total on the header's progress bar, and lets the player
 * leave once the send request has finished. Init must run before Show, because Show's counter
 * tween reads its start value from the counter text that Init fills with the pre-battle score.
 * Init subscribes to the communication events and starts CoShowButton; either the success or the
 * fail event sets canShowOkButtonFromRequest, which releases that coroutine to reveal the OK
 * button and unsubscribe. If the count crosses the loot box score, one chest flies toward the shop
 * button.
 */
using PRILEVIO.WeeklyEvent.ConfigReaders;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


public class WeeklyBattleMenu : CommonMenu
{
    //progress bar
    [SerializeField]
    private WeeklyEventHead head;
    [SerializeField]
    private WeeklyEventPanel panel;

    [SerializeField]
    private TextV2 tryCompleteText;

    [SerializeField]
    private TextV2 eventNameText;

    [SerializeField]
    private TextV2 resultText;

    [SerializeField]
    private TextV2 bestText;

    [SerializeField]
    private TextV2 okButtonText;

    [SerializeField]
    private TextV2 counter;

    [SerializeField]
    private Button okButton;

    [SerializeField]
    private Transform badgeTransform;

    [SerializeField]
    private RectTransform barFiller;

    [SerializeField]
    private CanvasGroup resultPanel;

    [SerializeField]
    private CanvasGroup okButtonCanvasGroup;

    [SerializeField]
    private RawImage fade;

    [SerializeField]
    private Transform content;

    [SerializeField]
    private Animator waitingIndicator;

    [SerializeField]
    private ParticleSystem confetti;

    [SerializeField]
    private Image shopButtonImage;

    /// <summary>
    /// Show's timeline; its OnKill callback clears this field, and OnDestroy kills it.
    /// </summary>
    private Sequence sequence;

    /// <summary>
    /// Set by either send-result handler; CoShowButton polls it every frame.
    /// </summary>
    private bool canShowOkButtonFromRequest;

    private bool newBestResult;
    /// <summary>
    /// Lets StartRewardAnimation run its checks only once, although both the counting tween's
    /// setter and a later callback call it.
    /// </summary>
    private bool wasStartRewardAnimation;

    private int scoreBeforeBattle;

    private int currentBattleScore;
    private int scoreAfterBattle;

    /// <summary>
    /// Score that fills the bar: the bar shows the running score divided by this value.
    /// </summary>
    private int scoreForLootBox;

    ShakeAnimation shakeAnim = new ShakeAnimation();

    //METHODS
    public void Init(int scoreBeforeBattle, int currentBattleScore, int scoreForLootBox, int lastBestResult, string playerNick, string playerLevel)
    {
        this.scoreBeforeBattle = scoreBeforeBattle;
        this.currentBattleScore = currentBattleScore;
        this.scoreForLootBox = scoreForLootBox;
        // Target of Show's counting tween, and the value checked against scoreForLootBox for the
        // chest reward.
        this.scoreAfterBattle = scoreBeforeBattle + currentBattleScore;

        head.SetupManual(scoreBeforeBattle, WeeklyEventManager.Instance.BeforeBattleScore.EventType, WeeklyEventManager.Instance.BeforeBattleScore.EventID, true);
        // Replaces the tier-based progress that SetupManual just set with the ratio to the loot
        // box score; for example, 40 of 100 gives 0.4.
        head.SetBarProgress((float)scoreBeforeBattle / scoreForLootBox, false);

        panel.Init(-1, Leaderboards.LeaderboardService.Instance.PlayerAlias, currentBattleScore);
        panel.MarkAsMe();
        // Show's tween parses this text as its starting value, so it must hold a plain integer
        // before Show runs.
        counter.text = scoreBeforeBattle.ToString();
        // Strictly greater: equalling the previous best shows no badge and no confetti.
        newBestResult = currentBattleScore > lastBestResult;
        badgeTransform.gameObject.SetActive(newBestResult);
        wasStartRewardAnimation = false;

        // Handlers are attached before SendResults, so an event raised during that call still
        // reaches them.
        WeeklyEventManager.Instance.Communication.StartWaitingIndicator += WeeklyEventManager_StartWaitingIndicator;
        WeeklyEventManager.Instance.Communication.SendResultsSuccess += WeeklyEventManager_ResultsSuccessfullySent;
        WeeklyEventManager.Instance.Communication.SendResultsFail += WeeklyEventManager_ResultsSendFail;

        // Keeps the OK button hidden until either result event arrives.
        this.RunCoroutineOnGameObject(CoShowButton());

        WeeklyEventManager.Instance.Communication.SendResults(currentBattleScore);

        shopButtonImage.gameObject.SetActive(false);

        shopButtonImage.rectTransform.ApplySafeAreaInsetToRectTransform(ScreenUtils.Edge.Left);

    }

    //EVENT HANDLERS
    protected override void Awake()
    {
        base.Awake();

        tryCompleteText.text = LocalizationManager.Instance.Get("weeklyevent.endBattleMenu.attemptCompleted");

        resultText.text = LocalizationManager.Instance.Get("weeklyevent.endBattleMenu.result");

        bestText.text = LocalizationManager.Instance.Get("weeklyevent.menu.best");

        okButtonText.text = LocalizationManager.Instance.Get("gui.btn.ok");

        // Stays empty until Init writes the pre-battle score into it.
        counter.text = string.Empty;

        // The OK button stays inactive until the send request ends, while Show's sequence fades in
        // its canvas group on its own schedule.
        okButton.gameObject.SetActive(false);
        badgeTransform.gameObject.SetActive(false);

        barFiller.sizeDelta = Vector2.zero;

        resultPanel.alpha = 0f;

        okButtonCanvasGroup.alpha = 0f;

        fade.color = Color.clear;

        // Starts six times larger and hidden, so Show can reveal it, shrink it to 0.8 and then
        // settle it at 1.
        eventNameText.transform.localScale = new Vector3(6f, 6f, 1f);
        eventNameText.gameObject.SetActive(false);


        okButton.onClick.AddListener(OnOkButtonClicked);

    }

    /// <summary>
    /// This empty override keeps the base back-key handling from running for this menu, so the OK
    /// button is the way out.
    /// </summary>
    public override void OnBackKeyPressed()
    {

    }

    public override void Show()
    {
        base.Show();

        // SetUpdate(true) runs the timeline on unscaled time, ignoring Time.timeScale. The steps
        // are: dim the screen, pop in the event name with a sound and a shake, count the score,
        // fade in the result panel with confetti, then fade in the OK button group, for about 4
        // seconds in all.
        sequence = DOTween.Sequence().SetUpdate(true)
                    .Append(fade.DOFade(0.6f, 0.6f))
                    .AppendInterval(0.9f)
                    .AppendCallback(() =>
                    {
                        eventNameText.gameObject.SetActive(true);
                        SoundManager.Instance.TryPlayOn<SoundsBattle>((m) => m.Star());

                    })
                    .Append(eventNameText.transform.DOScale(new Vector3(0.8f, 0.8f, 1f), 0.2f).SetEase(Ease.OutSine))
                    .AppendCallback(() =>
                    {
                        shakeAnim.Shake(content, content.localPosition);
                        GameController.Instance.CameraController.ShakeOnBulletShot();
                    })
                    .Append(eventNameText.transform.DOScale(Vector3.one, 0.1f).SetEase(Ease.Linear))
                    .AppendInterval(0.6f)
                    .AppendCallback(() => PlayRewardMenuCountingSound(currentBattleScore))
                    .Append(
                        DOTween.To(() =>
                        {
                            // The getter runs when this tween starts and reads the pre-battle
                            // score that Init put in the counter.
                            return System.Convert.ToInt32(counter.text);

                        }, (count) =>
                        {
                            counter.text = count.ToString();
                            // Fill is the running total over the loot box score; once it reaches
                            // 1, the chest animation starts mid-count.
                            float f = (float)count/scoreForLootBox;
                            head.SetBarProgress(f, true);
                            if (f >= 1)
                            {
                                StartRewardAnimation();
                            }
                        }, scoreAfterBattle, 0.2f)
                    )
                    .AppendCallback(() =>
                    {
                        // Runs even if the count already triggered the animation; the flag and
                        // threshold checks in StartRewardAnimation allow at most one chest.
                        StartRewardAnimation();
                    })
                    .AppendInterval(0.5f)
                    .Append(resultPanel.DOFade(1f, 0.2f))
                    .AppendCallback(() => StartConfetti())
                    .AppendInterval(0.5f)
                    .Append(okButtonCanvasGroup.DOFade(1f, 0.2f))
                    .OnKill(() => sequence = null);

    }

    /// <summary>
    /// Flies one shop box from the head's reward icon to the shop button only when this battle
    /// crosses the loot box score. For example, 80 before plus 30 earned against 100 flies it,
    /// while 100 before, or 90 after, does not. The flag is set before the threshold checks, so the
    /// first call decides for the whole menu.
    /// </summary>
    private void StartRewardAnimation()
    {

        if (wasStartRewardAnimation)
        {
            return;
        }
        wasStartRewardAnimation = true;
        if (scoreBeforeBattle >= scoreForLootBox)
        {
            return;
        }
        if (scoreAfterBattle < scoreForLootBox)
        {
            return;
        }

        Game.Instance.FlyingRewardAnimator.AnimateReward(QuestRewardFactory.OneShopBox(Shop.Box.Shop_Box1), SetAnimationPositionsForChest);

    }

    private void StartConfetti()
    {
        if (newBestResult)
        {
            confetti.Play();
        }
    }

    /// <summary>
    /// Callback given to AnimateReward to fill in the start and end points of the flight.
    /// </summary>
    private void SetAnimationPositionsForChest(RewardType rewardtype, FlyingRewardAnimator.Positions positions)
    {
        positions.StartPosition = new FlyingMoney.AnimPosition(head.RewardIcom);
        positions.EndPosition = new FlyingMoney.AnimPosition(shopButtonImage);
    }

    private void PlayRewardMenuCountingSound(int amount)
    {
        // Caps the ticks at five: 3 points give 3 ticks, 12 points give 5.
        Game.Instance.RunCoroutineOnGameObject(CoPlayRewardMenuCounting(amount > 4 ? 5 : amount));
    }

    private System.Collections.Generic.IEnumerator<float> CoPlayRewardMenuCounting(int count)
    {
        for (int i = 0; i < count; i++)
        {
            SoundManager.Instance.TryPlayOn<SoundsCommon>((m) => m.PlayRewardMenuCounting());

            // Spacing of 0.4/count keeps all ticks within about 0.4 seconds; with a zero or
            // negative count the loop never runs, so no division takes place.
            yield return MEC.Timing.WaitForSeconds(0.4f/count);
        }
    }

    System.Collections.Generic.IEnumerator<float> CoShowButton()
    {
        // The button stays hidden for as long as neither result handler has set the flag.
        while (!canShowOkButtonFromRequest)
        {
            yield return MEC.Timing.WaitForFrame;
        }

        okButton.gameObject.SetActive(canShowOkButtonFromRequest);

        // The result is known, so later events from the communication object no longer reach this
        // menu.
        WeeklyEventManager.Instance.Communication.StartWaitingIndicator -= WeeklyEventManager_StartWaitingIndicator;
        WeeklyEventManager.Instance.Communication.SendResultsSuccess -= WeeklyEventManager_ResultsSuccessfullySent;
        WeeklyEventManager.Instance.Communication.SendResultsFail -= WeeklyEventManager_ResultsSendFail;


    }

    void WeeklyEventManager_StartWaitingIndicator()
    {
        waitingIndicator.Play(ClipData.HashGreen);
    }

    void WeeklyEventManager_ResultsSuccessfullySent()
    {
        canShowOkButtonFromRequest = true;
        waitingIndicator.Play(ClipData.HashOk);
    }

    void WeeklyEventManager_ResultsSendFail()
    {
        // A failure also releases the OK button, so the player can leave whatever the send result.
        canShowOkButtonFromRequest = true;
        waitingIndicator.Play(ClipData.HashFailed);
    }

    void OnOkButtonClicked()
    {
        MapLoader.RequestMenu(MapLoader.RequestedMenu.LeaderboardMenu);
        GameController.Instance.ExitFromBattle(false, true);
    }

    void OnDestroy()
    {
        // Stops the timeline so its callbacks no longer touch this menu's objects, then drops the
        // subscriptions in case CoShowButton never got to remove them.
        TweenUtils.KillAndNull(ref sequence);

        WeeklyEventManager.Instance.Communication.StartWaitingIndicator -= WeeklyEventManager_StartWaitingIndicator;
        WeeklyEventManager.Instance.Communication.SendResultsSuccess -= WeeklyEventManager_ResultsSuccessfullySent;
        WeeklyEventManager.Instance.Communication.SendResultsFail -= WeeklyEventManager_ResultsSendFail;
    }
}
