/*
 * Shows a quest prompt for crash support, coins video, stamina video, roulette or the daily quest,
 * with a giver sprite, a description, an optional reward panel and one button section. One of the
 * public Init methods sets questType, and Refresh then picks the sprites, texts and active
 * section. The OK, claim and support buttons all call OnButtonOkClicked, which branches on
 * questType. For the video types the menu subscribes to the quest's events so that Refresh runs
 * again when a video ends or availability changes, and Cleanup removes those handlers on Hide or
 * disable. Claiming a video reward may present a new QuestUnitMenu when another video is
 * available.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class QuestUnitMenu : WindowMenu
{
    /// <summary>
    /// Indices into the sections of sectionSelectorButtons; Refresh and OnButtonOkClicked choose
    /// one of them to show the matching button group or the progress bar.
    /// </summary>
    private const int SectionOk = 0;
    private const int SectionWatchVideo = 1;
    private const int SectionSupport = 2;
    private const int SectionProgressBar = 3;
    private const int SectionClaim = 4;

    [SerializeField] private TextV2 textDescription;
    [SerializeField] private GameObject rewardPanelPlace;
    [SerializeField] private TextV2 textReward;
    [SerializeField] private PrefabInstance rewardPanelInstance;

    [SerializeField] private SectionSelector sectionSelectorButtons;

    [SerializeField] private Button buttonOk;
    [SerializeField] private Button buttonSupport;
    [SerializeField] private ProgressBar progressBar;
    [SerializeField] private Button buttonClaim;
    [SerializeField] private TextV2 textOk;
    [SerializeField] private TextV2 textSupport;

    [SerializeField] private PrefabInstance buttonWatchVideoInstance;

    [SerializeField] private Image giver;
    [SerializeField] private Sprite unitRadio;
    [SerializeField] private Sprite unitCinema;
    [SerializeField] private Sprite unitCinemaImproved;
    [SerializeField] private Sprite unitSpins;
    [SerializeField] private Sprite unitFuel;
    [SerializeField] private Sprite unitFuelAlternative;
    [SerializeField] private Sprite unitTexas;

    [SerializeField] private GreenGlow yellowGlow;

    [SerializeField] private SpriteState spriteStateYellow;
    [SerializeField] private SpriteState spriteStateGreen;

    [SerializeField] private RectTransform balloonRect;

    private BaseQuestButton.QuestType questType;
    /// <summary>
    /// Counts presses of the support button for CrashSupport. Init resets it; 0 shows the support
    /// section, and 1 or more shows the thank-you section.
    /// </summary>
    private int crashOKclicks;
    private RewardPanel rewardPanel;
    /// <summary>
    /// While true, Refresh returns at once. It is set during a video reward claim and cleared by
    /// Init.
    /// </summary>
    private bool isRefreshBlocked;
    /// <summary>
    /// Chooses the alternative fuel sprite and description for StaminaVideo.
    /// </summary>
    private bool isAlternativeStaminaOffer = false;

    public BaseQuestButton.QuestType MenuType { get { return questType; } }
    /// <summary>
    /// True once the user has confirmed or claimed; Show resets it.
    /// </summary>
    public bool IsOKClicked { get; private set; }

    private WatchVideoButton buttonWatchVideo;
    private WatchVideoButton ButtonWatchVideo
    {
        // Fetched from the prefab instance on first access and then cached; Awake is the first to
        // touch it, to subscribe Clicked.
        get { return buttonWatchVideo ?? (buttonWatchVideo = buttonWatchVideoInstance.GetInstance<WatchVideoButton>()); }
    }

    /// <summary>
    /// Set when a claim presents another QuestUnitMenu, so that Cleanup leaves the quest button
    /// forced active.
    /// </summary>
    private bool isRelaunchingMenu = false;
    /// <summary>
    /// Balloon sizes: large for CrashSupport, common for the video types; every other type keeps
    /// whatever size was set last.
    /// </summary>
    private static readonly Vector2 CommonBalloonSize = new Vector2(144f, 96f);
    private static readonly Vector2 LargeBalloonSize = new Vector2(160f, 112f);

    protected override void Awake()
    {
        base.Awake();

        FullscreenCloseButtonClicked.AddListener(OnFullscreenCloseButtonClicked);
        ButtonClose.onClick.AddListener(OnCloseButtonClicked);
        buttonOk.onClick.AddListener(OnButtonOkClicked);
        // The OK, claim and support buttons share one handler, and questType decides the action.
        buttonClaim.onClick.AddListener(OnButtonOkClicked);
        buttonSupport.onClick.AddListener(OnButtonOkClicked);

        ButtonWatchVideo.Clicked += OnWatchVideoButtonClicked;

        textReward.text = LocalizationManager.Instance.Get("quest.reward");
    }

    private void OnDisable()
    {
        // Removes the video quest handlers even when the menu is disabled without going through
        // Hide.
        Cleanup();
    }

    public override void Show()
    {
        base.Show();
        IsOKClicked = false;
        isRelaunchingMenu = false;
    }

    public override void Hide()
    {
        base.Hide();
        Cleanup();
    }

    // rewards
    //--------------------------------------------

    private void ToggleRewardPanel(bool active)
    {
        rewardPanelPlace.SetActive(active);
        rewardPanelInstance.gameObject.SetActive(active);
    }

    private void ResetRewardPanel()
    {
        // Hidden by default; only the video types and DailyQuest turn it back on with their
        // reward.
        ToggleRewardPanel(false);

        switch (questType)
        {
        case BaseQuestButton.QuestType.CoinsVideo:
        case BaseQuestButton.QuestType.StaminaVideo:
            // Created once, on first need. The DailyQuest claim in OnButtonOkClicked uses this
            // same instance, so Refresh must have run before it.
            if (rewardPanel == null) { rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>(); }
            ToggleRewardPanel(true);
            var q = SpecialQuestManager.Instance.GetVideoQuest(questType).Reward;
            rewardPanel.Set(q, false, false);
            break;
        case BaseQuestButton.QuestType.DailyQuest:
            if (rewardPanel == null) { rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>(); }
            ToggleRewardPanel(true);
            q = DailyQuestManager.Instance.Reward;
            rewardPanel.Set(q, false, false);
            break;
        }
    }

    // initialize
    //--------------------------------------------

    public void InitCrash()
    {
        var description = LocalizationManager.Instance.Get("quest.description.CrashSupport");
        Init(description, BaseQuestButton.QuestType.CrashSupport);
    }

    public void InitVideo(BaseQuestButton.QuestType questType, bool isAlternativeStaminaOffer = false)
    {
        Init(null, questType, isAlternativeStaminaOffer);
    }

    public void InitRoulette()
    {
        var description = LocalizationManager.Instance.Get("quest.Roulette.description");
        Init(description, BaseQuestButton.QuestType.Roulette);
    }

    public void InitDailyBonus(string description)
    {
        Init(description, BaseQuestButton.QuestType.DailyQuest);
    }

    private void Init(string description, BaseQuestButton.QuestType questType, bool isAlternativeStaminaOffer = false)
    {
        // Every Init restarts the crash support flow at its first step.
        crashOKclicks = 0;

        this.questType = questType;
        // Null keeps the current text. InitVideo passes null because Refresh writes the video
        // description itself.
        if (description != null)
        {
            textDescription.text = description;
        }

        switch (questType)
        {
        case BaseQuestButton.QuestType.CoinsVideo:
        case BaseQuestButton.QuestType.StaminaVideo:
            balloonRect.sizeDelta = CommonBalloonSize;
            var q = SpecialQuestManager.Instance.GetVideoQuest(questType);
            q.VideoFinished += OnVideoFinished;
            q.VideoAvailabilityChanged += OnVideoAvailabilityChanged;
            // Keeps the quest's button shown while this menu is open; Cleanup clears the flag
            // unless the menu is being relaunched.
            q.IsQuestButtonStateForcedActive = true;
            if (questType == BaseQuestButton.QuestType.StaminaVideo)
            {
                // The alternative offer applies when the caller asks for it or when stamina is
                // already above the low threshold. A relaunch after a stamina claim, for example,
                // passes true.
                this.isAlternativeStaminaOffer = isAlternativeStaminaOffer || ((StaminaVideoQuest) q).IsAboveLowStamina;
                ((StaminaVideoQuest)q).IsAvailableAboveLowStamina = true;
            }
            break;
        case BaseQuestButton.QuestType.CrashSupport:
            balloonRect.sizeDelta = LargeBalloonSize;
            break;
        }

        // Clears any block left by an earlier claim before the first Refresh.
        isRefreshBlocked = false;
        Refresh();
    }

    private void Cleanup()
    {
        // Only the video types hold subscriptions; the other types need no teardown.
        switch (questType)
        {
        case BaseQuestButton.QuestType.CoinsVideo:
        case BaseQuestButton.QuestType.StaminaVideo:
            var q = SpecialQuestManager.Instance.GetVideoQuest(questType);
            q.VideoFinished -= OnVideoFinished;
            q.VideoAvailabilityChanged -= OnVideoAvailabilityChanged;

            // the menu can be closing because a new one is opening with the video finished when we were under the video menu.
            // As we saw the video finished and we have the chance to claim the reward, we don't want the QuestButton to hide
            if (!isRelaunchingMenu)
            {
                q.IsQuestButtonStateForcedActive = false;
            }
            break;
        }
    }

    // state machine
    //--------------------------------------------

    private void Refresh()
    {
        if (isRefreshBlocked)
        {
            return; // used by asynchronous refresh delay
        }

        switch (questType)
        {
        case BaseQuestButton.QuestType.CrashSupport:
            giver.sprite = unitRadio;
            yellowGlow.gameObject.SetActive(false);

            buttonOk.spriteState = spriteStateGreen;
            buttonOk.image.sprite = spriteStateGreen.highlightedSprite;
            Disabler.SetUIElementGrayscale(buttonOk.transform, false);

            textOk.text = LocalizationManager.Instance.Get("gui.menu.thankYou");
            textSupport.text = LocalizationManager.Instance.Get("gui.menu.support");

            // With 0 clicks the support button is shown; after the first press the OK section with
            // the thank-you text is shown.
            sectionSelectorButtons.ActiveSectionIndex = crashOKclicks == 0 ? SectionSupport : SectionOk;
            break;

        case BaseQuestButton.QuestType.CoinsVideo:
        case BaseQuestButton.QuestType.StaminaVideo:
            var q = SpecialQuestManager.Instance.GetVideoQuest(questType);

            string textDescriptionText = null;
            if (questType == BaseQuestButton.QuestType.CoinsVideo)
            {
                // Example: after one reward claimed in a row, RewardsClaimedInARow is 1, so the
                // improved sprite and the improved description are used.
                var improved = ((CoinsVideoQuest)q).RewardsClaimedInARow >= 1;
                giver.sprite = improved ? unitCinemaImproved : unitCinema;
                textDescriptionText = LocalizationManager.Instance.Get(improved
                    ? "quest.VideoCoins.improvedDescription"
                    : "quest.description.Video");
            }
            else
            {
                var isAlternative = isAlternativeStaminaOffer;
                giver.sprite = isAlternative ? unitFuelAlternative : unitFuel;
                textDescriptionText = LocalizationManager.Instance.Get(isAlternative
                    ? "quest.VideoStamina.alternativeDescription"
                    : "quest.description.Video");
            }
            textDescription.text = textDescriptionText;

            // When a reward awaits claim, the OK section becomes a yellow, glowing claim button;
            // otherwise the watch-video section is shown.
            var isWaitingForClaim = q.IsWaitingForClaim;
            if (isWaitingForClaim)
            {
                sectionSelectorButtons.ActiveSectionIndex = SectionOk;
                textOk.text = LocalizationManager.Instance.Get("quest.claim");

                yellowGlow.gameObject.SetActive(true);

                var buttonState = spriteStateYellow;
                buttonOk.spriteState = buttonState;
                buttonOk.image.sprite = buttonState.highlightedSprite;
                Disabler.SetUIElementGrayscale(buttonOk.transform, false);
            }
            else
            {
                sectionSelectorButtons.ActiveSectionIndex = SectionWatchVideo;
                ButtonWatchVideo.Init(WatchVideoButton.TextType.Watch);

                // The watch button stays in its section but is grayed out while no video can be
                // played.
                var watchVideoButtonBlocked = !q.IsVideoAvailable;
                Disabler.SetUIElementGrayscale(ButtonWatchVideo.transform, watchVideoButtonBlocked, Materials.Instance.UIGrayscaleGreenish);
            }
            break;

        case BaseQuestButton.QuestType.Roulette:
            giver.sprite = unitSpins;

            (buttonOk as GreenButton).RequireGlow = false;
            buttonOk.spriteState = spriteStateGreen;
            buttonOk.image.sprite = spriteStateGreen.highlightedSprite;
            Disabler.SetUIElementGrayscale(buttonOk.transform, false);
            textOk.text = LocalizationManager.Instance.Get("quest.Roulette.go");

            // Index 0 is SectionOk, which shows the button with the roulette "go" text.
            sectionSelectorButtons.ActiveSectionIndex = 0;
            break;

        case BaseQuestButton.QuestType.DailyQuest:
            giver.sprite = unitTexas;

            // When the quest is complete the claim button is shown; otherwise the progress bar
            // shows the quest's progress and text in yellow, with the clock icon hidden.
            if (DailyQuestManager.Instance.IsComplete)
            {
                sectionSelectorButtons.ActiveSectionIndex = SectionClaim;
            }
            else
            {
                progressBar.Progress = DailyQuestManager.Instance.Progress;
                progressBar.Text = DailyQuestManager.Instance.ProgressText;
                progressBar.Color = Colors.CommonEnum.Yellow;
                progressBar.ImageClock.gameObject.SetActive(false);
                sectionSelectorButtons.ActiveSectionIndex = SectionProgressBar;
            }
            break;

        default:
            // Any quest type without a branch here throws.
            throw new InvalidOperationException("QuestUnitMenu questType " + questType);
        }

        // Resizes the giver to fit its new sprite, then rebuilds the reward panel for the current
        // type.
        giver.SetNativeSize();
        ResetRewardPanel();
    }

    // timer callbacks
    //--------------------------------------------

    private void OnVideoFinished()
    {
        // Refresh reads the quest state again, for example switching to the claim button once
        // IsWaitingForClaim is set.
        Refresh();
    }

    private void OnVideoAvailabilityChanged(bool isAvailable)
    {
        Refresh();
    }

    // user actions
    //--------------------------------------------

    private void OnButtonOkClicked()
    {
        switch (questType)
        {
        case BaseQuestButton.QuestType.CrashSupport:
            // The first press opens the crash conversation dialog and shows the thank-you OK
            // button; the second press sets IsOKClicked and closes.
            crashOKclicks++;
            if (crashOKclicks == 1)
            {
                HelpShiftHandler.Instance.ShowConversationDialog("Crash");
                sectionSelectorButtons.ActiveSectionIndex = 0;
            }
            else
            {
                IsOKClicked = true;
                RaiseMenuClosed();
            }
            break;

        case BaseQuestButton.QuestType.CoinsVideo:
        case BaseQuestButton.QuestType.StaminaVideo:
            OnClaimVideoRewardButtonClicked(questType);
            break;

        case BaseQuestButton.QuestType.Roulette:
            IsOKClicked = true;
            // Closes this menu before presenting the roulette menu.
            RaiseMenuClosed();
            MenuManager.Instance.Present<RouletteMenu>();
            break;

        case BaseQuestButton.QuestType.DailyQuest:
            // Claims the daily reward and animates it from the panel set up by Refresh;
            // IsOKClicked stays false on this path.
            rewardPanel.AnimateFlyingReward(DailyQuestManager.Instance.ClaimReward(), null, false);
            RaiseMenuClosed();
            break;
        }
    }

    private void OnWatchVideoButtonClicked()
    {
        var q = SpecialQuestManager.Instance.GetVideoQuest(questType);
        // Ignored while a reward awaits claim, so no new video starts before the claim.
        if (q.IsWaitingForClaim) { return; }

        q.PlayVideo();
    }

    private void OnClaimVideoRewardButtonClicked(BaseQuestButton.QuestType questType)
    {
        var quest = SpecialQuestManager.Instance.GetVideoQuest(questType);
        // Returns unless a reward is waiting to be claimed.
        if (!quest.IsWaitingForClaim) { return; }

        // Refresh is blocked now and will be unblocked by the closing callback below, after the quest is tore down if available.
        // this is to avoid losing the last frame in animations, in case the new menu is another video menu.
        isRefreshBlocked = true;

        IsOKClicked = true;
        // Grays out the OK button while the reward flies.
        Disabler.SetUIElementGrayscale(buttonOk.transform, true, Materials.Instance.UIGrayscaleGreenish);

        var reward = quest.ClaimReward(true);

        // Lock stays on until the flying-reward animation ends and its callback calls Unlock.
        Lock();
        rewardPanel.AnimateFlyingReward(reward, delegate {
            Unlock();
            // a so-called dirty "state machine" :-) But it works pretty well, considering
            // the presentation menu manager doesnt trigger events such as "apply effect before open window", for instance.
            if (questType == BaseQuestButton.QuestType.CoinsVideo)
            {
                // CheckVideoAvailability(true) decides the next step: with no further video the
                // menu closes; otherwise a new QuestUnitMenu is presented for the next video,
                // hiding this one.
                if (!quest.CheckVideoAvailability(true))
                {
                    RaiseMenuClosed();
                }
                else
                {
                    isRelaunchingMenu = true;
                    // Coins relaunch with the default offer.
                    MenuManager.Instance.Present<QuestUnitMenu>(m => m.InitVideo(questType, false), MenuManager.PresentMenuOptions.HideTopMenu);
                }
            }
            else if (questType == BaseQuestButton.QuestType.StaminaVideo)
            {
                if (!quest.CheckVideoAvailability(true))
                {
                    RaiseMenuClosed();
                }
                else
                {
                    isRelaunchingMenu = true;
                    // A stamina relaunch always uses the alternative offer.
                    MenuManager.Instance.Present<QuestUnitMenu>(m => m.InitVideo(questType, true), MenuManager.PresentMenuOptions.HideTopMenu);
                }
            }
            else
            {
                // Only the video types reach this handler through OnButtonOkClicked.
                throw new InvalidOperationException(questType.ToString());
            }
        });
    }

    private void OnFullscreenCloseButtonClicked()
    {
        RaiseMenuClosed();
        if (questType == BaseQuestButton.QuestType.CoinsVideo)
        {
            var quest = (CoinsVideoQuest)SpecialQuestManager.Instance.GetVideoQuest(questType);
            bool hadReceivedReward = quest.RewardsClaimedInARow >= 1;
            // Without a reward claimed in a row the quest is kept as it is when the menu is dismissed.
            if (!hadReceivedReward)
            {
                return;
            }
        }

        // Every other case, StaminaVideo included, goes on to Reject through OnCloseButtonClicked.
        OnCloseButtonClicked();
    }
    private void OnCloseButtonClicked()
    {
        switch (questType)
        {
        case BaseQuestButton.QuestType.CoinsVideo:
        case BaseQuestButton.QuestType.StaminaVideo:
            var q = SpecialQuestManager.Instance.GetVideoQuest(questType);
            // Only the video quests are rejected; the other types do nothing here.
            q.Reject();
            break;
        }
    }
}
