/*
 * Maintains a scrolling list of quest buttons for one side of the menu: the left side shows
 * special quests and the right side shows offers, time boxes and the weekly event. Each button is
 * created in response to a manager event or during the first build in CreateButtons. It is then
 * either placed straight into the scroll content (visibleButtons) or parked under the hidden
 * newQuestsQueue (newButtons) until an appear animation moves it in. Appear, complete and hide
 * animations all go through a one-at-a-time action queue. Each queued coroutine must call
 * OnQueuedActionFinished to release the next one, so animations never overlap. Scroll arrows fade
 * in and out according to how much content lies above or below the viewport.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class QuestsPanel : MonoBehaviour
{
    /// <summary>
    /// Selects which set of manager events a panel subscribes to and which buttons it builds; None
    /// matches neither case, so such a panel subscribes to nothing and builds no buttons.
    /// </summary>
    public enum PanelType
    {
        None = -1,
        Left,
        Right,
    }

    [SerializeField] ScrollRect scrollRect;
    [SerializeField] Image arrowUp;
    [SerializeField] Image arrowDown;
    [SerializeField] QuestButton questButtonPrefab;
    [SerializeField] TimeBoxesQuestButton timeBoxesQuestButtonPrefab;
    [SerializeField] WeeklyEventQuestButton weeklyEventQuestButtonPrefab;
    [SerializeField] BaseQuestButton offersButtonPrefab;
    [SerializeField] CanvasGroup scrollCanvasGroup;
    [SerializeField] PanelType panelType;

    /// <summary>
    /// Buttons that live in the scroll content, in the same top-to-bottom order as their siblings,
    /// so list indices line up with on-screen positions during the slide animations.
    /// </summary>
    List<BaseQuestButton> visibleButtons = new List<BaseQuestButton>();
    /// <summary>
    /// Buttons created with animation requested; they sit under newQuestsQueue until
    /// CoAnimateNewQuestsQueuedAction moves them into the content.
    /// </summary>
    List<BaseQuestButton> newButtons = new List<BaseQuestButton>();
    /// <summary>
    /// Stays false during the initial build, so buttons that have already appeared before are
    /// placed without animation, and CoAnimateNewQuests does nothing; once true, every newly
    /// created button animates.
    /// </summary>
    bool didCreateButtons;

    /// <summary>
    /// True while a queued action is running; only OnQueuedActionFinished clears it.
    /// </summary>
    bool isQueueBusy;
    Queue<Action> queuedActions = new Queue<Action>();

    RectTransform newQuestsQueue; // for animation

    /// <summary>
    /// Remembered on each click so OnQuestUnitMenuClosed can find the same button again after the
    /// menu closes.
    /// </summary>
    BaseQuestButton.QuestType lastClickedButtonType;

    /// <summary>
    /// Excludes non-interactable buttons, so a button that has been disabled for hiding is not
    /// found again by type lookups.
    /// </summary>
    IEnumerable<BaseQuestButton> VisibleButtons { get { return visibleButtons.Where(b => b.IsInteractable); } }

    /// <summary>
    /// Type lookups search this combined sequence, so a button waiting to appear counts as existing
    /// and is not created twice.
    /// </summary>
    IEnumerable<BaseQuestButton> AllButtons
    {
        get
        {
            foreach (var button in VisibleButtons)
            {
                yield return button;
            }
            foreach (var button in newButtons)
            {
                yield return button;
            }
        }
    }

    void Awake()
    {
        scrollRect.onValueChanged.AddListener(OnScrollValueChanged);

        // The parking container is created under this panel rather than under the scroll content,
        // so queued buttons stay out of the layout until they are animated in.
        var queue = Instantiate(CommonUIPrefabs.Instance.Empty, transform, false);
        queue.name = "NewQuestsQueue";
        newQuestsQueue = queue.Init();
    }

    void Start()
    {
        StartCoroutine(CoWaitForScrollContent());
    }

    /// <summary>
    /// Must mirror the subscriptions made in CreateButtons for the same panelType.
    /// </summary>
    void OnDestroy()
    {
        switch (panelType)
        {
            case PanelType.Left:
                SpecialQuestManager.Instance.CoinsVideo.QuestButtonStateChanged -= OnVideoQuestButtonStateChanged;
                SpecialQuestManager.Instance.StaminaVideo.QuestButtonStateChanged -= OnVideoQuestButtonStateChanged;
                RateGame.Instance.NeedRateChanged -= OnNeedRateGameChanged;
                RateGame.Instance.Rated -= OnGameRated;
                SpecialQuestManager.Instance.CrossPromoQuestDA.NeedCheckForCreateButton -= OnNeedCheckCreateFirstDeadAhead;
                SpecialQuestManager.Instance.CrossPromoQuestDA.HideFromPanel -= OnNeedHideDeadAheadCrossPromo;
                SpecialQuestManager.Instance.Inbox.InboxChanged -= CheckInboxButton;
                FacebookManager.FbLogin.SessionStateChanged -= FbLogin_SessionStateChanged;
                RouletteManager.Instance.FeatureAvailableChanged -= RouletteAvailableChanged;
                DailyQuestManager.Instance.DailyQuestChanged -= OnDailyBonusChanged;
                break;
            case PanelType.Right:
                TimeBoxes.Instance.FeatureBecameAvailable -= OnTimeBoxesFeatureBecameAvailable;
                DiscountsManager.Instance.Services[Discount.ServiceTypes.ValuePack].Changed -= OnValuePacksChanged;
                DiscountsManager.Instance.Services[Discount.ServiceTypes.ShopBundle].Changed -= OnShopBundlesChanged;
                WeeklyEventManager.Instance.EventData.EventVisibleStateChanged -= OnEventVisibleStateChanged;
                break;
        }
    }

    IEnumerator CoWaitForScrollContent()
    {
        // Waits a frame at a time only while there are visible buttons and both the content and
        // the viewport report zero height. It then builds the buttons and sets the arrows as if
        // scrolled to the top (normalized y of 1).
        while (visibleButtons.Count > 0 && scrollRect.content.rect.height <= 0 && ((RectTransform)scrollRect.transform).rect.height <= 0)
        {
            yield return null;
        }
        CreateButtons();
        OnScrollValueChanged(new Vector2(0f, 1f));
    }

    #region ActionQueue

    /// <summary>
    /// Every animation is routed through here; the action runs at once when the queue is idle,
    /// otherwise it runs when the previous one reports finished.
    /// </summary>
    void EnqueueAction(Action action)
    {
        queuedActions.Enqueue(action);
        DoQueuedActions();
    }

    void DoQueuedActions()
    {
        if (isQueueBusy)
        {
            return;
        }

        if (queuedActions.Count > 0)
        {
            var action = queuedActions.Dequeue();
            isQueueBusy = true;
            // The action only starts a coroutine; isQueueBusy is set before it runs, so a nested
            // EnqueueAction made synchronously inside it is queued instead of running
            // concurrently.
            action();
        }
    }

    /// <summary>
    /// Called by each queued coroutine when it ends; calling it while no action is running is
    /// treated as a bookkeeping error and throws.
    /// </summary>
    void OnQueuedActionFinished()
    {
        if (!isQueueBusy)
        {
            throw new InvalidOperationException();
        }

        isQueueBusy = false;
        DoQueuedActions();
    }

    #endregion

    #region DelegateHandlers

    /// <summary>
    /// Any quest other than StaminaVideo is treated as the coins video. An active quest with no
    /// button gets one. An existing button plays its completed animation only when the quest is
    /// waiting for a claim. An inactive quest hides its button.
    /// </summary>
    void OnVideoQuestButtonStateChanged(VideoQuest quest, bool isActive)
    {
        var type = BaseQuestButton.QuestType.CoinsVideo;
        if (quest == SpecialQuestManager.Instance.StaminaVideo)
        {
            type = BaseQuestButton.QuestType.StaminaVideo;
        }

        var existedButton = AllButtons.FirstOrDefault(b => b.Type == type);

        if (isActive)
        {
            if (existedButton == null)
            {
                CreateCommonVideoButton(type);
                StartCoroutine(CoAnimateNewQuests());
            }
            else
            {
                if (quest.IsWaitingForClaim)
                {
                    AnimateCompletedQuest(existedButton);
                }
            }
        }
        else
        {
            if (existedButton != null)
            {
                HideButton(existedButton);
            }
        }
    }

    void HideButton(Func<BaseQuestButton, bool> predicate)
    {
        BaseQuestButton button = AllButtons.FirstOrDefault(predicate);
        if (button != null)
        {
            HideButton(button);
        }
    }

    /// <summary>
    /// A button still waiting to appear was never shown, so it is removed and destroyed immediately
    /// without animation. A visible button must be among the interactable VisibleButtons or this
    /// throws. Its hiding animation starts only while the panel is active in the hierarchy;
    /// otherwise nothing happens to it.
    /// </summary>
    void HideButton(BaseQuestButton button)
    {
        int newIndex = newButtons.IndexOf(button);
        if (newIndex != -1)
        {
            newButtons.RemoveAt(newIndex);
            Destroy(button.gameObject);
        }
        else
        {
            if (VisibleButtons.FirstOrDefault(b=> b == button) == null)
            {
                throw new InvalidOperationException("button not found in VisibleButtons");
            }

            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(CoAnimateButtonHiding(button));
            }
        }
    }

    void OnNeedRateGameChanged()
    {
        CreateRateGameButton();
    }

    void OnNeedCheckCreateFirstDeadAhead()
    {
        TryCreateCrossPromoDeadAhead();
    }

    void OnGameRated()
    {
        HideButton(b => b.Type == BaseQuestButton.QuestType.RateGame);
    }

    void OnNeedHideDeadAheadCrossPromo()
    {
        HideButton(b => b.Type == BaseQuestButton.QuestType.DownloadDA);
    }

    void OnDailyBonusChanged(DailyQuestManager.DailyQuestData data, bool isNew, bool isComplete)
    {
        CreateOrUpdateDailyQuestButton();
    }


    /// <summary>
    /// With inbox items, a missing button is created and animated in. An existing one gets a red
    /// mark only when the inbox is new and the inbox menu is not showing. With no items, the button
    /// is hidden.
    /// </summary>
    void CheckInboxButton(bool hasInboxItems, bool hasNewItems)
    {
        Debug.LogFormat("CheckInboxButton hasInboxItems:{0} hasNewItems:{1}", hasInboxItems, hasNewItems);

        var type = BaseQuestButton.QuestType.Inbox;
        var existedButton = AllButtons.FirstOrDefault(b => b.Type == type);

        if (hasInboxItems)
        {
            if (existedButton == null)
            {
                CreateInboxButton();
                StartCoroutine(CoAnimateNewQuests());
            }
            else if (SpecialQuestManager.Instance.Inbox.IsNew && !MenuManager.Instance.GetMenu<InboxMenu>().IsShowing)
            {
                existedButton.SetRedMark(true);
            }
        }
        else
        {
            if (existedButton != null)
            {
                HideButton(existedButton);
            }
        }
    }

    void CreateInboxButton()
    {
        var inboxQuest = SpecialQuestManager.Instance.Inbox;

        var obj = Instantiate(questButtonPrefab);

#pragma warning disable
        // Animates when the initial build is over, or when the inbox button has never appeared on
        // the panel before.
        bool animate = didCreateButtons || !inboxQuest.DidAppearOnQuestsPanel;
#pragma warning restore

        AddButton(obj, animate);
        obj.InitSpecial(BaseQuestButton.QuestType.Inbox);
        obj.ButtonClicked += OnQuestButtonClicked;
    }

    void OnTimeBoxesFeatureBecameAvailable()
    {
        CreateTimeBoxesButton();
    }

    #endregion

    #region Creating buttons


    /// <summary>
    /// Places the button directly during the initial build only if the quest has appeared before or
    /// is already waiting for a claim; afterwards it always animates. The caller starts the appear
    /// animation.
    /// </summary>
    void CreateCommonVideoButton(BaseQuestButton.QuestType type)
    {
        VideoQuest quest = SpecialQuestManager.Instance.GetVideoQuest(type);

#pragma warning disable
        var animate = didCreateButtons || !quest.IsWaitingForClaim && !quest.DidAppearOnQuestsPanel;
#pragma warning restore

        var obj = Instantiate(questButtonPrefab);
        AddButton(obj, animate);
        obj.InitSpecial(type);
        obj.ButtonClicked += OnQuestButtonClicked;
    }


    /// <summary>
    /// Compares whether a shop bundle discount exists with whether its button exists. When they
    /// agree, only the timer is refreshed. Otherwise the button is created and appended at the
    /// bottom, or hidden.
    /// </summary>
    void CheckSBDiscountButton()
    {
        var existedButton = AllButtons.FirstOrDefault(b => b.Type == BaseQuestButton.QuestType.Offers);

        bool needShow = DiscountsManager.Instance.Services[Discount.ServiceTypes.ShopBundle].Current != null;
        bool shown = existedButton != null;
        if (needShow == shown)
        {
            if (shown)
            {
                existedButton.GetComponent<OfferTimer>().Refresh();
            }
            return;
        }
        if (needShow)
        {
            var obj = Instantiate(offersButtonPrefab);

            // Uses the OffersQuest flag to decide placement on the first build, even though this
            // runs after didCreateButtons may already be true.
            AddButton(obj, !SpecialQuestManager.Instance.OffersQuest.DidAppearOnQuestsPanel);
            obj.Init(PanelType.Right, BaseQuestButton.QuestType.Offers);
            obj.Button.onClick.AddListener(OnOffersButtonClicked);
            obj.GetComponent<OfferTimer>().Refresh();
            obj.LastSibling = true;
            StartCoroutine(CoAnimateNewQuests());
        }
        else
        {
            HideButton(existedButton);
        }
    }

    /// <summary>
    /// Same pattern as the shop bundle button, but for value packs. The timer's service type is set
    /// on both paths because the button comes from the same offers prefab.
    /// </summary>
    void CheckValuePackButton()
    {
        var existedButton = AllButtons.FirstOrDefault(b => b.Type == BaseQuestButton.QuestType.ValuePack);

        bool needShow = DiscountsManager.Instance.Services[Discount.ServiceTypes.ValuePack].Current != null;
        bool shown = existedButton != null;
        if (needShow == shown)
        {
            if (shown)
            {
                OfferTimer offerTimer = existedButton.GetComponent<OfferTimer>();

                offerTimer.ServiceType = Discount.ServiceTypes.ValuePack;
                offerTimer.Refresh();
            }
            return;
        }
        if (needShow)
        {
            var obj = Instantiate(offersButtonPrefab);

            AddButton(obj, !SpecialQuestManager.Instance.OffersQuest.DidAppearOnQuestsPanel);
            obj.Init(PanelType.Right, BaseQuestButton.QuestType.ValuePack);
            obj.Button.onClick.AddListener(OnValuePackButtonClicked);

            OfferTimer offerTimer = obj.GetComponent<OfferTimer>();
            offerTimer.ServiceType = Discount.ServiceTypes.ValuePack;
            offerTimer.Refresh();

            obj.LastSibling = true;
            StartCoroutine(CoAnimateNewQuests());
        }
        else
        {
            HideButton(existedButton);
        }
    }

    /// <summary>
    /// Reaching this with no active value pack throws, since the button should only exist while the
    /// discount service reports a current pack.
    /// </summary>
    void OnValuePackButtonClicked()
    {
        if (Shop.Instance.ActiveValuePack == ValuePack.Null)
        {
            throw new Exception("ValuePack button clicked but valuePack not exist");
        }

        MenuManager.Instance.Present<AssistantPackShopMenu>(m => m.Init(AssistantPackShopMenu.OpenState.ValuePack, false, null), MenuManager.PresentMenuOptions.None);
    }

    void OnOffersButtonClicked()
    {
        if (Shop.Instance.ActiveShopBundle == ShopBundle.Null)
        {
            throw new Exception("Discount button clicked but discount not exists");
        }

        MenuManager.Instance.Present<OfferMenu>(m => m.InitActiveShopBundle(), MenuManager.PresentMenuOptions.None);
    }

    /// <summary>
    /// Does not start the appear animation itself; when animated, the button waits under
    /// newQuestsQueue until a later CoAnimateNewQuests drains it.
    /// </summary>
    void CreateTimeBoxesButton()
    {
        if (TimeBoxes.Instance.IsFeatureAvailable)
        {
            var obj = Instantiate(timeBoxesQuestButtonPrefab);
            AddButton(obj, !SpecialQuestManager.Instance.TimeBoxesQuest.DidAppearOnQuestsPanel);
            obj.Init(this);
            obj.ButtonClicked += OnQuestButtonClicked;
        }
    }

    /// <summary>
    /// An existing button is removed only when the feature becomes unavailable; hiding on
    /// visibility changes is handled by OnEventVisibleStateChanged.
    /// </summary>
    void TryCreateWeeklyEventButton()
    {
        BaseQuestButton existedButton = AllButtons.FirstOrDefault(b => b.Type == BaseQuestButton.QuestType.WeeklyEvent);

        if (existedButton != null)
        {
            if (!WeeklyEventManager.Instance.IsFeatureAvailable)
            {
                HideButton(b => b.Type == BaseQuestButton.QuestType.WeeklyEvent);
            }
            return;
        }

        if (!WeeklyEventManager.Instance.IsFeatureAvailable || !WeeklyEventManager.Instance.EventData.EventButtonVisible)
        {
            return;
        }

        var obj = Instantiate(weeklyEventQuestButtonPrefab);
        AddButton(obj, !SpecialQuestManager.Instance.WeeklyEventQuest.DidAppearOnQuestsPanel);
        obj.Init();
        obj.ButtonClicked += OnQuestButtonClicked;
        obj.LastSibling = true;

        // Before the first build finishes, CoAnimateNewQuests would return at once, so starting it
        // is skipped here.
        if (didCreateButtons)
        {
            StartCoroutine(CoAnimateNewQuests());
        }
    }

    void TryCreateRouletteButton()
    {
        var existedButton = AllButtons.FirstOrDefault(b => b.Type == BaseQuestButton.QuestType.Roulette);

        if (existedButton != null)
        {
            if (!RouletteManager.Instance.IsFeatureAvailable)
            {
                HideButton(b => b.Type == BaseQuestButton.QuestType.Roulette);
            }
            return;
        }

        if (!RouletteManager.Instance.IsFeatureAvailable)
        {
            return;
        }

        var obj = Instantiate(questButtonPrefab);
        AddButton(obj, !SpecialQuestManager.Instance.RouletteQuest.DidAppearOnQuestsPanel);
        obj.InitSpecial(BaseQuestButton.QuestType.Roulette);
        obj.ButtonClicked += OnQuestButtonClicked;

        if (didCreateButtons)
        {
            StartCoroutine(CoAnimateNewQuests());
        }
    }

    /// <summary>
    /// Creates the DownloadDA button only when the quest asks to be on the panel and no such button
    /// exists yet. Removal goes through OnNeedHideDeadAheadCrossPromo.
    /// </summary>
    void TryCreateCrossPromoDeadAhead()
    {
        if (!SpecialQuestManager.Instance.CrossPromoQuestDA.IsNeedOnPanel())
        {
            return;
        }

        var existedButton = AllButtons.FirstOrDefault(b => b.Type == BaseQuestButton.QuestType.DownloadDA);

        if (existedButton != null)
        {
            return;
        }

        var obj = Instantiate(questButtonPrefab);
        AddButton(obj, !SpecialQuestManager.Instance.CrossPromoQuestDA.DidAppearOnQuestsPanel);
        obj.InitSpecial(BaseQuestButton.QuestType.DownloadDA);
        obj.ButtonClicked += OnQuestButtonClicked;

        if (didCreateButtons)
        {
            StartCoroutine(CoAnimateNewQuests());
        }
    }

    /// <summary>
    /// Creates a button on every call while NeedRate is true, with no check for an existing
    /// RateGame button, and leaves any appear animation to a later CoAnimateNewQuests.
    /// </summary>
    void CreateRateGameButton()
    {
        if (RateGame.Instance.NeedRate)
        {
            var obj = Instantiate(questButtonPrefab);
            AddButton(obj, !SpecialQuestManager.Instance.RateGameQuest.DidAppearOnQuestsPanel);
            obj.InitSpecial(BaseQuestButton.QuestType.RateGame);
            obj.ButtonClicked += OnQuestButtonClicked;
        }
    }

    /// <summary>
    /// Creates the daily quest button if it is missing, then syncs its red mark and completed
    /// state. A completed quest plays the completed animation only on an already-existing button,
    /// not one created in this call. With no quest, any daily button is hidden.
    /// </summary>
    void CreateOrUpdateDailyQuestButton()
    {
        if (DailyQuestManager.Instance.HasQuest)
        {
            // The cast yields null if the found button is not a QuestButton, which sends control
            // down the creation branch.
            QuestButton questButton = AllButtons.FirstOrDefault(b => b.Type == BaseQuestButton.QuestType.DailyQuest) as QuestButton;
            bool alreadyAnimated = false;

            if (questButton == null)
            {
                alreadyAnimated = true;
                questButton = Instantiate(questButtonPrefab);

                AddButton(questButton, !SpecialQuestManager.Instance.DailyQuest.DidAppearOnQuestsPanel);

                questButton.InitSpecial(BaseQuestButton.QuestType.DailyQuest);
                questButton.ButtonClicked += OnQuestButtonClicked;
                StartCoroutine(CoAnimateNewQuests());
            }

            if (!DailyQuestManager.Instance.IsComplete)
            {
                questButton.SetRedMark(DailyQuestManager.Instance.IsUpdated);
                questButton.SetCompleted(false);
            }
            else
            {
                questButton.SetRedMark(DailyQuestManager.Instance.IsUpdated);
                questButton.SetCompleted(true);
                if (!alreadyAnimated)
                {
                    AnimateCompletedQuest(questButton);
                }
            }
        }
        else
        {
            HideButton(b => b.Type == BaseQuestButton.QuestType.DailyQuest);
        }
    }

    void CreateCrashButton()
    {
        if (SpecialQuestManager.Instance.CrashQuest.IsActive)
        {
            var obj = Instantiate(questButtonPrefab);
            AddButton(obj, !SpecialQuestManager.Instance.CrashQuest.DidAppearOnQuestsPanel);
            obj.InitSpecial(BaseQuestButton.QuestType.CrashSupport);
            obj.ButtonClicked += OnQuestButtonClicked;
        }
    }

    /// <summary>
    /// Runs once per panel, from CoWaitForScrollContent. It clears placeholder children, subscribes
    /// to the events for this side, builds the initial buttons, then marks the build as done. The
    /// flag is set last so every button created here uses the first-build placement rules.
    /// </summary>
    void CreateButtons()
    {
        if (visibleButtons.Count != 0)
        {
            throw new InvalidOperationException();
        }

        // Destroy is deferred to the end of the frame, so the children keep their indices while
        // this loop runs.
        for (int i = 0; i < scrollRect.content.childCount; i++)
        {
            Destroy(scrollRect.content.GetChild(i).gameObject);
        }

        switch (panelType)
        {
            case PanelType.Left:
                SpecialQuestManager.Instance.CoinsVideo.QuestButtonStateChanged += OnVideoQuestButtonStateChanged;
                SpecialQuestManager.Instance.StaminaVideo.QuestButtonStateChanged += OnVideoQuestButtonStateChanged;
                RateGame.Instance.NeedRateChanged += OnNeedRateGameChanged;
                RateGame.Instance.Rated += OnGameRated;
                SpecialQuestManager.Instance.CrossPromoQuestDA.NeedCheckForCreateButton += OnNeedCheckCreateFirstDeadAhead;
                SpecialQuestManager.Instance.CrossPromoQuestDA.HideFromPanel += OnNeedHideDeadAheadCrossPromo;
                DailyQuestManager.Instance.DailyQuestChanged += OnDailyBonusChanged;
                SpecialQuestManager.Instance.Inbox.InboxChanged += CheckInboxButton;
                FacebookManager.FbLogin.SessionStateChanged += FbLogin_SessionStateChanged;
                RouletteManager.Instance.FeatureAvailableChanged += RouletteAvailableChanged;
                break;
            case PanelType.Right:
                TimeBoxes.Instance.FeatureBecameAvailable += OnTimeBoxesFeatureBecameAvailable;
                DiscountsManager.Instance.Services[Discount.ServiceTypes.ValuePack].Changed += OnValuePacksChanged;
                DiscountsManager.Instance.Services[Discount.ServiceTypes.ShopBundle].Changed += OnShopBundlesChanged;
                WeeklyEventManager.Instance.EventData.EventVisibleStateChanged += OnEventVisibleStateChanged;
                break;
        }

        switch (panelType)
        {
            case PanelType.Left:
                CreateCrashButton();
                CreateRateGameButton();
                CreateOrUpdateDailyQuestButton();
                OnVideoQuestButtonStateChanged(SpecialQuestManager.Instance.CoinsVideo, SpecialQuestManager.Instance.CoinsVideo.IsQuestButtonActive);
                OnVideoQuestButtonStateChanged(SpecialQuestManager.Instance.StaminaVideo, SpecialQuestManager.Instance.StaminaVideo.IsQuestButtonActive);
                TryCreateCrossPromoDeadAhead();
                TryCreateRouletteButton();
                // Primes the inbox button from the current request list, then triggers an inbox
                // reload if the session is already logged in.
                CheckInboxButton(FacebookManager.FbRequests.Inbox.Any(), SpecialQuestManager.Instance.Inbox.IsNew);
                FbLogin_SessionStateChanged(FacebookManager.FbLogin.State);
                break;
            case PanelType.Right:
                CreateTimeBoxesButton();
                CheckSBDiscountButton();
                CheckValuePackButton();
                TryCreateWeeklyEventButton();
                break;
        }

        // Forces layout so the arrow calculation below sees the content height that includes the
        // new buttons.
        Canvas.ForceUpdateCanvases();

        OnScrollValueChanged(scrollRect.normalizedPosition);
        didCreateButtons = true;
    }

    /// <summary>
    /// On hide, the weekly event quest is reset before its button is removed.
    /// </summary>
    private void OnEventVisibleStateChanged(bool show)
    {
        if(show)
        {
            TryCreateWeeklyEventButton();
        }
        else
        {
            SpecialQuestManager.Instance.WeeklyEventQuest.ResetQuest();
            HideButton(x=> x.Type == BaseQuestButton.QuestType.WeeklyEvent);
        }
    }

    void RouletteAvailableChanged()
    {
        TryCreateRouletteButton();
    }

    /// <summary>
    /// Only a transition to LoggedIn triggers an inbox reload; the resulting InboxChanged event
    /// then drives CheckInboxButton.
    /// </summary>
    void FbLogin_SessionStateChanged(FbLogin.LoginState state)
    {
        if (state == FbLogin.LoginState.LoggedIn)
        {
            FacebookManager.FbRequests.LoadInbox(false);
        }
    }

    void OnValuePacksChanged(Discount.IService service)
    {
        CheckValuePackButton();
    }

    void OnShopBundlesChanged(Discount.IService service)
    {
        CheckSBDiscountButton();
    }

    /// <summary>
    /// Initializes the button for this side, then either parks it for animation or places it in the
    /// content. The canvas update lets the layout position a directly placed button before
    /// SetInitialPosition reads it.
    /// </summary>
    void AddButton(BaseQuestButton button, bool animate)
    {
        button.Init(panelType);

        if (animate)
        {
            newButtons.Add(button);
            button.transform.SetParent(newQuestsQueue, false);
        }
        else
        {
            visibleButtons.Add(button);
            button.transform.SetParent(scrollRect.content, false);

            Canvas.ForceUpdateCanvases();
            button.QuestAnimation.SetInitialPosition(true, true);
        }
    }

    #endregion

    #region UI Scripts + other

    /// <summary>
    /// The crash support menu is shown directly and watched through MenuClosed so its button can be
    /// hidden afterwards. Every other type is presented through MenuManager. Types not listed, such
    /// as Offers and ValuePack, use their own onClick listeners instead.
    /// </summary>
    void OnQuestButtonClicked(BaseQuestButton button)
    {
        lastClickedButtonType = button.Type;

        switch (button.Type)
        {
            case BaseQuestButton.QuestType.CrashSupport:
                QuestUnitMenu crashMenu = MenuManager.Instance.GetMenu<QuestUnitMenu>();
                crashMenu.MenuClosed += OnQuestUnitMenuClosed;
                crashMenu.InitCrash();
                MenuManager.Instance.Show<QuestUnitMenu>(null);
                break;
            case BaseQuestButton.QuestType.CoinsVideo:
            case BaseQuestButton.QuestType.StaminaVideo:
                MenuManager.Instance.Present<QuestUnitMenu>(m => m.InitVideo(button.Type, false), MenuManager.PresentMenuOptions.None);
                break;
            case BaseQuestButton.QuestType.TimeBoxes:
                MenuManager.Instance.Present<TimeBoxesMenu>(m => m.Init(), MenuManager.PresentMenuOptions.None);
                break;
            case BaseQuestButton.QuestType.Roulette:
                MenuManager.Instance.Present<QuestUnitMenu>(m => m.InitRoulette(), MenuManager.PresentMenuOptions.None);
                break;
            case BaseQuestButton.QuestType.RateGame:
                MenuManager.Instance.Present<RateGameMenu>(null, MenuManager.PresentMenuOptions.None);
                break;
            case BaseQuestButton.QuestType.DownloadDA:
                MenuManager.Instance.Present<CrossPromoMenu>(m => m.Init(SpecialQuestManager.Instance.CrossPromoQuestDA), MenuManager.PresentMenuOptions.None);
                break;
            case BaseQuestButton.QuestType.Trader:
                MenuManager.Instance.Present<TraderMenu>(m => m.Init(false), MenuManager.PresentMenuOptions.None);
                break;
            case BaseQuestButton.QuestType.Inbox:
                MenuManager.Instance.Present<InboxMenu>(null, MenuManager.PresentMenuOptions.None);
                break;
            case BaseQuestButton.QuestType.WeeklyEvent:
                MenuManager.Instance.Present<WeeklyEventMenu>(null, MenuManager.PresentMenuOptions.None);
                break;
            case BaseQuestButton.QuestType.DailyQuest:
                DailyQuestManager.Instance.SetViewed();
                MenuManager.Instance.Present<QuestUnitMenu>(m => m.InitDailyBonus(DailyQuestManager.Instance.Description), MenuManager.PresentMenuOptions.None);
                break;
        }
    }

    /// <summary>
    /// Searches only interactable visible buttons and returns null if none has the remembered type.
    /// </summary>
    BaseQuestButton FindLastClickedButton()
    {
        return VisibleButtons.FirstOrDefault(b => lastClickedButtonType == b.Type);
    }

    /// <summary>
    /// Unsubscribes first so the handler runs once per click. Only a crash support menu disables
    /// its quest and animates its button away.
    /// </summary>
    void OnQuestUnitMenuClosed(CommonMenu commonMenu, CommonMenu.CloseOptions options)
    {
        QuestUnitMenu menu = (QuestUnitMenu)commonMenu;

        menu.MenuClosed -= OnQuestUnitMenuClosed;

        MenuManager.Instance.Hide<QuestUnitMenu>();

        switch (menu.MenuType)
        {
            case BaseQuestButton.QuestType.CrashSupport:
                SpecialQuestManager.Instance.CrashQuest.Disable();
                StartCoroutine(CoAnimateButtonHiding(FindLastClickedButton()));
                break;
        }
    }

    /// <summary>
    /// Arrow opacity is the scroll distance divided by 20, so 10 units above the top gives alpha
    /// 0.5, and 20 or more gives alpha 1 or higher. An arrow is hidden only when its opacity is
    /// exactly zero. For the bottom arrow, with content height 500, content y 100 and viewport 300,
    /// the hidden remainder is 100, so alpha is 5 and the arrow is fully visible.
    /// </summary>
    void OnScrollValueChanged(Vector2 value)
    {
        var yPos = scrollRect.content.localPosition.y;

        var imgUpColor = arrowUp.color;
        var opacityUp = yPos < 0 ? 0 : yPos / 20f;
        arrowUp.gameObject.SetActive(opacityUp != 0f);
        imgUpColor.a = opacityUp;
        arrowUp.color = imgUpColor;

        // A non-positive viewport height is clamped to zero so it cannot inflate the bottom
        // remainder.
        float panelHeight = ((RectTransform)scrollRect.transform).rect.height;
        if (panelHeight <= 0)
        {
            panelHeight = 0;
        }
        var btmDelta = (scrollRect.content.rect.height - scrollRect.content.localPosition.y - panelHeight);

        Color downColor = arrowDown.color;
        var opacityBtm = btmDelta < 0 ? 0 : btmDelta / 20f;
        arrowDown.gameObject.SetActive(opacityBtm != 0f);
        downColor.a = opacityBtm;
        arrowDown.color = downColor;
    }

    /// <summary>
    /// Runs all pending completed animations before draining the queue of new buttons; each step
    /// waits for the previous one to finish.
    /// </summary>
    public IEnumerator CoAnimateCompletedAndNewQuests()
    {
        yield return StartCoroutine(CoAnimateCompletedQuests());
        yield return StartCoroutine(CoAnimateNewQuests());
    }

    /// <summary>
    /// Collects the flagged buttons first, then animates them one after another, each waiting for
    /// its own queued action to finish.
    /// </summary>
    IEnumerator CoAnimateCompletedQuests()
    {
        var buttonsToAnimate = new List<BaseQuestButton>();

        foreach (var button in VisibleButtons)
        {
            if (button.NeedAnimateAsCompleted)
            {
                buttonsToAnimate.Add(button);
            }
        }

        foreach (var button in buttonsToAnimate)
        {
            yield return StartCoroutine(CoAnimateCompletedQuest(button));
        }
    }

    /// <summary>
    /// The flag is set even when the panel is inactive. No animation is queued in that case, but a
    /// parked button still plays the completed animation when it later appears.
    /// </summary>
    public void AnimateCompletedQuest(BaseQuestButton button)
    {
        button.NeedAnimateAsCompleted = true;
        if (gameObject.activeInHierarchy)
        {
            EnqueueAction(() => StartCoroutine(CoAnimateCompletedQuestQueuedAction(button)));
        }
    }

    /// <summary>
    /// Waits until the queued action reports finished, so callers can chain animations in order.
    /// </summary>
    IEnumerator CoAnimateCompletedQuest(BaseQuestButton button)
    {
        bool isFinished = false;
        EnqueueAction(() => StartCoroutine(CoAnimateCompletedQuestQueuedAction(button, () => isFinished = true)));

        while (!isFinished)
        {
            yield return null;
        }
    }

    /// <summary>
    /// A null button skips the animation but still releases the queue. The queue is released before
    /// onFinish runs, so the next queued action may already start inside OnQueuedActionFinished.
    /// </summary>
    IEnumerator CoAnimateCompletedQuestQueuedAction(BaseQuestButton button, System.Action onFinish = null)
    {
        if (button != null)
        {
            button.AnimateAsCompleted();
            yield return WaitFor.Second;
        }

        OnQueuedActionFinished();

        if (onFinish != null)
        {
            onFinish();
        }
    }


    /// <summary>
    /// Does nothing until the first build has finished; buttons created earlier stay parked until a
    /// later call.
    /// </summary>
    IEnumerator CoAnimateNewQuests()
    {
        if (!didCreateButtons)
        {
            yield break;
        }

#pragma warning disable
        bool isFinished = false;
#pragma warning restore

        EnqueueAction(() => StartCoroutine(CoAnimateNewQuestsQueuedAction(() => isFinished = true)));

        while (!isFinished)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Moves every parked button into the content one at a time. A button not marked LastSibling
    /// goes to the top; a marked one goes to the bottom. For each button, the final layout
    /// positions are measured first, then the new button is taken out of the layout so the others
    /// snap back to their old positions. The layout group is frozen, and the others slide to the
    /// measured targets while the new button slides in from the left.
    /// </summary>
    IEnumerator CoAnimateNewQuestsQueuedAction(System.Action onFinish)
    {
        if (newQuestsQueue.childCount == 0)
        {
            OnQueuedActionFinished();
            onFinish();
            yield break;
        }

        var tweensYTo = new List<float>();

        scrollCanvasGroup.interactable = false;

        VerticalLayoutGroup verticalGroup = scrollRect.content.GetComponent<VerticalLayoutGroup>();

        while (newQuestsQueue.childCount > 0)
        {
            var buttonToShow = newQuestsQueue.GetChild(0).GetComponent<BaseQuestButton>();
            // A child no longer in newButtons, such as one HideButton removed whose deferred
            // Destroy has not run yet, is still reparented so the child count drops and the loop
            // ends, but it is not animated.
            var removed = newButtons.Remove(buttonToShow);
            buttonToShow.transform.SetParent(scrollRect.content, false);

            if (!removed)
            {
                continue;
            }

            if (buttonToShow.LastSibling)
            {
                visibleButtons.Add(buttonToShow);
                buttonToShow.transform.SetAsLastSibling();
            }
            else
            {
                visibleButtons.Insert(0, buttonToShow);
                buttonToShow.transform.SetAsFirstSibling();
            }

            Canvas.ForceUpdateCanvases();

            tweensYTo.Clear();

            // Records target heights for list entries after index 0; for a button inserted at the
            // top, index 0 is the new button itself, so these are the targets of all the other
            // buttons.
            for (int i = 1; i < visibleButtons.Count; i++)
            {
                var b = visibleButtons[i];
                tweensYTo.Add(b.transform.localPosition.y);
            }

            // Deactivating the new button and updating the canvas puts the others back at their
            // pre-insertion positions; disabling the layout group then keeps the layout from
            // overriding the tweens.
            buttonToShow.gameObject.SetActive(false);
            Canvas.ForceUpdateCanvases();
            verticalGroup.enabled = false;

            buttonToShow.gameObject.SetActive(true);
            buttonToShow.QuestAnimation.SetInitialPosition(true, true);
            buttonToShow.QuestAnimation.HideToLeftImmediate();
            SoundManager.Instance.TryPlayOn<SoundsMap>(m => m.NewQuest());

            buttonToShow.OnAppearedOnQuestsPanel();

            var sequence = buttonToShow.QuestAnimation.CreateSequenceAppear();
            // Holds the sequence for 0.6 seconds after the appear animation before the next button
            // is processed.
            sequence.AppendInterval(0.6f);

            // The sliding tweens are inserted at time zero, so they run alongside the appear
            // animation over 0.2 seconds.
            for (int i = 1; i < visibleButtons.Count; i++)
            {
                var prevButton = visibleButtons[i];
                sequence.Insert(0f, prevButton.transform.DOLocalMoveY(tweensYTo[i - 1], 0.2f));
            }

            sequence.Play();
            yield return sequence.WaitForCompletion();

            if (buttonToShow.NeedAnimateAsCompleted)
            {
                buttonToShow.AnimateAsCompleted();
                yield return WaitFor.Second;
            }

            verticalGroup.enabled = true;
        }

        scrollCanvasGroup.interactable = true;
        OnQueuedActionFinished();
        onFinish();
    }

    /// <summary>
    /// The button is disabled at once, before its queued turn. The coroutine then waits until the
    /// hiding action finishes.
    /// </summary>
    IEnumerator CoAnimateButtonHiding(BaseQuestButton buttonToHide)
    {
        buttonToHide.DisableButton();
        bool isFinished = false;
        EnqueueAction(() => StartCoroutine(CoAnimateButtonHidingQueuedAction(buttonToHide, () => isFinished = true)));

        while (!isFinished)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Does the reverse of the appear routine. It measures where the buttons below the target would
    /// sit without it, restores it, freezes the scroll and the layout, and plays the disappear
    /// animation while those buttons slide up. The button is destroyed and removed only after the
    /// animation, and the queue is released at the end. A null button just releases the queue.
    /// </summary>
    IEnumerator CoAnimateButtonHidingQueuedAction(BaseQuestButton buttonToHide, System.Action onFinish)
    {
        if (buttonToHide == null)
        {
            OnQueuedActionFinished();
            onFinish();
            yield break;
        }

        var buttonIndex = visibleButtons.FindIndex(b => b == buttonToHide);

        buttonToHide.gameObject.SetActive(false);
        Canvas.ForceUpdateCanvases();

        var tweensYTo = new List<float>();

        // If the button is not in visibleButtons, FindIndex gives -1 and this loop covers every
        // visible button.
        for (int i = buttonIndex + 1; i < visibleButtons.Count; i++)
        {
            var prevButton = visibleButtons[i];
            tweensYTo.Add(prevButton.transform.localPosition.y);
        }

        buttonToHide.gameObject.SetActive(true);
        buttonToHide.Unsubscribe();
        buttonToHide.SetRedMark(false);
        Canvas.ForceUpdateCanvases();

        scrollRect.enabled = false;
        VerticalLayoutGroup verticalGroup = scrollRect.content.GetComponent<VerticalLayoutGroup>();
        verticalGroup.enabled = false;

        scrollCanvasGroup.interactable = false;

        buttonToHide.QuestAnimation.SetInitialPosition(false, true);

        var sequence = buttonToHide.QuestAnimation.CreateSequenceDisappear();
        for (int i = buttonIndex + 1; i < visibleButtons.Count; i++)
        {
            // Maps the list index to the position in tweensYTo; with the hidden button at index 1
            // and four buttons, indices 2 and 3 use targets 0 and 1.
            int tweenIndex = i - (buttonIndex + 1);
            var prevButton = visibleButtons[i];
            sequence.Insert(0f, prevButton.transform.DOLocalMoveY(tweensYTo[tweenIndex], 0.2f));
        }

        sequence.Play();
        yield return sequence.WaitForCompletion();

        Destroy(buttonToHide.gameObject);
        visibleButtons.Remove(buttonToHide);

        // Waits a frame so the deferred Destroy has removed the button before the layout group and
        // scroll rect are turned back on.
        yield return null;
        scrollRect.enabled = true;
        verticalGroup.enabled = true;

        scrollCanvasGroup.interactable = true;

        OnQueuedActionFinished();
        onFinish();
    }

    #endregion
}
