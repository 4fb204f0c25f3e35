/*
 * Drives a trader panel with two modes: a seller view of buyable reward cards built from
 * SellerManager slots, and a craft view that slides the craft panel in. Init picks the starting
 * layout. OnShow subscribes to seller, craft and coin events, rebuilds the cards and starts a
 * timer that re-checks slot generation once a second; OnHide undoes all of that. Buying a card
 * spends coins, gives a copy of the reward, counts the sale for that slot, then either marks the
 * card purchased or reprices it. Each mode switch locks the parent menu while
 * SetCraftModeLerpValue moves the layout between seller (0) and craft (1).
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TraderContent : MonoBehaviour
{
    private enum Mode
    {
        None,
        Seller,
        Craft,
    }
    
    /// <summary>
    /// Works out from SellerManager whether the sell button is locked and which balloon and warning
    /// texts apply. IsLocked and BalloonKey keep the last computed values, so Validate must run
    /// before they are read.
    /// </summary>
    private class SellButtonState
    {
        private bool IsLockedByLimit { get; set; }
        
        private bool IsLockedByNoItems { get; set; }
        
        public bool IsLocked { get; private set; }

        /// <summary>
        /// The limit key wins over the no-items key. Validate never sets both flags, so the order
        /// only matters for the default caption.
        /// </summary>
        public string BalloonKey =>
            IsLockedByLimit ? "menu.trader.buttomCaptionLimit" :
            IsLockedByNoItems ? "menu.trader.noItemsBalloonText" :
            "menu.trader.bottomCaption";

        public void Validate()
        {
            var haveItems = SellerManager.Instance.HaveTargetsForPlayerSell;

            // The limit lock counts only when there are items. With no items the no-items lock
            // applies instead, so at most one flag is true.
            IsLockedByLimit = haveItems && SellerManager.Instance.AllTargetsToPlayerSellLockedByLimit;
            IsLockedByNoItems = !haveItems;
            IsLocked = IsLockedByLimit || IsLockedByNoItems;
        }

        public void ShowWarning()
        {
            // When neither lock is set, this stays null and no message is shown.
            string localization = null;
                        
            if (IsLockedByLimit)
            {
                localization = LocalizationManager.Instance.Get("menu.trader.tradeLimitReachedSell");
            }
            else if (IsLockedByNoItems)
            {
                localization = LocalizationManager.Instance.Get("menu.trader.noItemsWarn");
            }

            if (localization != null)
            {
                WarningMessageManager.Instance.ShowMessage(localization);
            }
        }
    }
    
    /// <summary>
    /// Section indices for selectorBalloons. Switches and craft animations set -1, which shows no
    /// balloon.
    /// </summary>
    private const int SectionBallonHello = 0;
    private const int SectionBallonSell = 1;
    private const int SectionBallonCraft = 2;
    
    [SerializeField] private TextV2 sellBalloonCaption;
    [SerializeField] private TextV2 craftBalloonCaption;
    [SerializeField] private HorizontalLayoutGroup groupPanels;
    [SerializeField] private QuestRewardCard prefabShopCard;
    [SerializeField] private Button buttonSell;
    [SerializeField] private Button buttonCraft;
    [SerializeField] private Button buttonSellFromCraft;
    [SerializeField] private MaterialGroupReplacer buttonSellMaterial;
    [SerializeField] private TextV2 remainingTime;
    [SerializeField] private Image guyImage;
    [SerializeField] private TraderCraftPanel traderCraftPanel;
    [SerializeField] private RectTransform bgTable;
    [SerializeField] private RectTransform bgCrates;
    [SerializeField] private Image craftMachine;
    [SerializeField] private Image craftMachinePart;
    [SerializeField] private LayoutElement mainLayoutElement;
    [SerializeField] private SectionSelector selectorTableBottom;
    [SerializeField] private ImageWithoutTexture backgroundColor;
    [SerializeField] private TextV2 helloBalloonCaption;
    [SerializeField] private SectionSelector selectorBalloons;
    
    private SellButtonState sellButtonState = new SellButtonState();
    
    /// <summary>
    /// Indexed by seller slot. Empty slots hold null. The length is fixed to SlotsToGenerate on the
    /// first RecreatePanels and is never resized later.
    /// </summary>
    private QuestRewardCard[] panels;
    /// <summary>
    /// Set by Init and cleared by any OpenSellMenu call, so OnShowCompleted opens the sell menu at
    /// most once per Init.
    /// </summary>
    private bool needSellMenu;
    /// <summary>
    /// Non-null while the timer runs. OnDisable and OnHide clear it so that BeginUpdatingTimer can
    /// start a new timer.
    /// </summary>
    private Coroutine coTimer;
    private Mode mode;

    private CommonMenu parentMenu;
    /// <summary>
    /// Only the first Init adds the click listener, because it checks that this field is still null
    /// before assigning it.
    /// </summary>
    private RawImage craftRewardFade;
    /// <summary>
    /// Snapshot of IsSellerUnlocked taken at Init. When it is false, OnShow subscribes to nothing
    /// and OnFocus does nothing.
    /// </summary>
    private bool isTraderEnabled;

    /// <summary>
    /// Becomes true when coins change while the panel is shown, and is reset on each OnShow.
    /// </summary>
    public bool NeedSyncOnHide { get; private set; }

    // While a craft animation runs.
    public bool IsLocked { get; private set; }

    /// <summary>
    /// True only in seller mode with the trader enabled and no switch or craft animation running,
    /// because each of those sets a different section.
    /// </summary>
    public bool IsTraderActiveForAction => selectorBalloons.ActiveSectionIndex == SectionBallonSell;

    private void Awake()
    {
        buttonSell.onClick.AddListener(OnSellButtonPressed);
        buttonSell.GetComponentInChildren<TextV2>().text = LocalizationManager.Instance.Get("menu.trader.sell");

        buttonCraft.onClick.AddListener(OnCraftButtonClicked);
        buttonCraft.GetComponentInChildren<TextV2>().text = LocalizationManager.Instance.Get("menu.craft.craft");
        
        buttonSellFromCraft.onClick.AddListener(OnSellFromCraftButtonClicked);
        buttonSellFromCraft.GetComponentInChildren<TextV2>().text = LocalizationManager.Instance.Get("menu.craft.backToStore");
        
        guyImage.maskable = false;
        craftBalloonCaption.text = LocalizationManager.Instance.Get("menu.craft.balloonCaption");
        helloBalloonCaption.text = LocalizationManager.Instance.Get("menu.trader.hello");

        remainingTime.gameObject.SetActive(true);
    }

    /// <summary>
    /// Unity stops coroutines on disable, so the handle is dropped to let the timer start again
    /// later.
    /// </summary>
    private void OnDisable()
    {
        coTimer = null;
        Unsubscribe();
    }

    /// <summary>
    /// Removing a handler that was never added does nothing for C# events, so both OnHide and
    /// OnDisable can call this.
    /// </summary>
    private void Unsubscribe()
    {
        SellerManager.Instance.ItemsChanged -= OnSellerItemsChanged;
        SellerManager.Instance.TradesChanged -= OnSellerTradesChanged;
        traderCraftPanel.CraftAnimationStarted -= OnCraftAnimationStarted;
        traderCraftPanel.CraftAnimationFinished -= OnCraftAnimationFinished;

        MoneyManager.Instance.CurrencyChanged[InGameCurrencies.Coins] -= OnCoinsChanged;
    }

    /// <summary>
    /// parentMenu must be assigned before the immediate switch, because the switch locks and
    /// unlocks it. A locked seller gets the hello balloon, the other table section and a fixed
    /// height of 114.
    /// </summary>
    public void Init(CommonMenu parentMenu, RawImage craftRewardFade, bool showSellMenu)
    {
        this.parentMenu = parentMenu;
        isTraderEnabled = SellerManager.Instance.IsSellerUnlocked;
        
        if (this.craftRewardFade == null)
        {
            craftRewardFade.GetComponent<Button>().onClick.AddListener(OnCraftRewardFadeClicked);
        }
        this.craftRewardFade = craftRewardFade;
        this.needSellMenu = showSellMenu;
        
        AnimateCraftModeSwitch(Mode.Seller, !isTraderEnabled, immediate: true);
    }

    public void OnShow()
    {
        NeedSyncOnHide = false;

        if (!isTraderEnabled)
        {
            return;
        }
        
        // Regenerates slots for the current network date before the cards are built, so they show
        // current slots.
        SellerManager.Instance.CheckDateForGenerateSlots(ConfigAndDateLoader.Instance.NTPBasedDate);

        SellerManager.Instance.ItemsChanged += OnSellerItemsChanged;
        SellerManager.Instance.TradesChanged += OnSellerTradesChanged;
        traderCraftPanel.CraftAnimationStarted += OnCraftAnimationStarted;
        traderCraftPanel.CraftAnimationFinished += OnCraftAnimationFinished;

        MoneyManager.Instance.CurrencyChanged[InGameCurrencies.Coins] += OnCoinsChanged;

        RecreatePanels();
        BeginUpdatingTimer();
        SellerManager.Instance.SetIsNewState(false);

        // Showing always puts the panel back in seller mode.
        if (mode == Mode.Craft)
        {
            AnimateCraftModeSwitch(Mode.Seller, false, immediate:true);
        }
    }

    public void OnFocus()
    {
        if (isTraderEnabled)
        {
            CheckCaptions();
            UpdateSellButtonMaterialState();
        }
    }

    public void AnimateNewDeals()
    {
        // Does nothing before the first RecreatePanels, and skips empty slots.
        foreach (var panel in panels ?? new QuestRewardCard[0])
        {
            if (panel != null)
            {
                panel.DoJumpAnimation();
            }
        }
    }

    private void OnSellerItemsChanged()
    {
        RecreatePanels();
    }

    private void OnSellerTradesChanged()
    {
        UpdateSellButtonMaterialState();
        
        CheckCaptions();
    }

    private void RecreatePanels()
    {
        groupPanels.enabled = true;
        
        // Destroy is deferred to the end of the frame, so childCount stays the same while this
        // loop runs.
        for (int i = 0; i < groupPanels.transform.childCount; i++)
        {
            Destroy(groupPanels.transform.GetChild(i).gameObject);
        }

        if (panels == null)
        {
            panels = new QuestRewardCard[SellerManager.Instance.SlotsToGenerate];
        }

        for (var i = 0; i < panels.Length; i++)
        {
            var reward = SellerManager.Instance.GetSellSlotInfo(i);

            if (reward == null)
            {
                panels[i] = null;
                continue;
            }
            
            var cardRefresher = new QuestRewardCardRefresher();
            // The slot's price comes from SellerManager, which is given the base price that
            // QuestRewardCalcPrice computes for the reward.
            var priceAmount = SellerManager.Instance.GetSellPrice(i, QuestRewardCalcPrice.CalcPrice(reward));
            cardRefresher.Init(i, reward, InGameCurrencies.Coins, priceAmount, false, false);
            cardRefresher.BuyClicked += OnButtonBuyClicked;
            
            // Cards exist only for non-null slots, so a child index may not match a slot index.
            // Lookups go through panels.
            var card = Instantiate(prefabShopCard, groupPanels.transform, false);
            
            // A slot already at its sell limit is shown as purchased.
            cardRefresher.SetAsPurchased(SellerManager.Instance.IsSellsLimitReached(i));
            
            card.Init(cardRefresher);
            panels[i] = card;
        }

        CheckCaptions();
        UpdateSellButtonMaterialState();
    }

    private void BeginUpdatingTimer()
    {
        if (coTimer == null)
        {
            coTimer = StartCoroutine(CoUpdateTimer());
        }
    }
    
    /// <summary>
    /// The format string is fetched once. Each loop writes the countdown, waits a second, then
    /// checks slot generation. That check can raise ItemsChanged and rebuild the cards.
    /// </summary>
    private IEnumerator CoUpdateTimer()
    {
        var localization = LocalizationManager.Instance.Get("menu.trader.remainingTime");
        
        while (true)
        {
            var remaining = SellerManager.Instance.TimeRemainingUntilItemsRefresh;
            
            var timeRemaining = TimeUtils.GetDurationText(remaining);
            remainingTime.text = string.Format(localization, timeRemaining);
            
            yield return WaitFor.Second;
            
            SellerManager.Instance.CheckDateForGenerateSlots(ConfigAndDateLoader.Instance.NTPBasedDate);
        }
    }

    /// <summary>
    /// card.Id is the slot index set in RecreatePanels. Steps run in this order: limit check, coin
    /// spend, payment to the seller, giving the reward, sale count, then marking the card or
    /// repricing it.
    /// </summary>
    private void OnButtonBuyClicked(QuestRewardCardRefresher card)
    {
        var index = card.Id;

        if (card.IsPurchased || SellerManager.Instance.IsSellsLimitReached(index))
        {
            WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get("purchasedAlready"));
            panels[index].DoJumpAnimation(false);
            return;
        }

        // Wraps the price as a QuestReward with a single currency entry, for example 150 Coins, so
        // TrySpendCurrency can charge it.
        var price = new QuestReward
        {
            Currencies = { [card.PriceCurrency] = card.PriceAmount }
        };

        // If spending fails, nothing is given and the sale count is unchanged.
        if (!Billing.ShopUtils.TrySpendCurrency(price, true))
        {
            panels[index].DoJumpAnimation(false);
            return;
        }

        SellerManager.Instance.GiveMoneyToSeller(card.PriceAmount);

        // Gives a clone, so the reward the card keeps showing is a separate object.
        var reward = card.SingleReward.Reward.Clone();
        reward.Give(true);
        
        if (card.PriceCurrency == InGameCurrencies.Coins)
        {
            Analytics.Instance.LogRewardReceived("BuyFromTraderForCoins" + card.PriceAmount, reward);
        }

        card.SingleReward.AnimateFlyingReward(reward);

        SellerManager.Instance.AddSellCount(index);

        // Checked again after AddSellCount. If this sale reached the slot's limit, the card is
        // marked purchased. Otherwise GetSellPrice is asked again with the new count.
        if (SellerManager.Instance.IsSellsLimitReached(index))
        {
            card.SetAsPurchased();
        }
        else
        {
            card.ChangePrice(
                InGameCurrencies.Coins,
                SellerManager.Instance.GetSellPrice(index, QuestRewardCalcPrice.CalcPrice(card.SingleReward.Reward))
            );
        }
        
        panels[index].Refresh();
        panels[index].DoJumpAnimation();
        
        CheckCaptions();

        AchievementService.Instance.Post(Achievement.BuyFromSeller);
    }

    private void CheckCaptions()
    {
        sellButtonState.Validate();
        
        sellBalloonCaption.text = LocalizationManager.Instance.Get(sellButtonState.BalloonKey);
    }

    /// <summary>
    /// Destroys the cards in reverse order. StopAllCoroutines ends the timer, so the handle is
    /// cleared to match.
    /// </summary>
    public void OnHide()
    {
        Unsubscribe();

        for (var i = groupPanels.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(groupPanels.transform.GetChild(i).gameObject);
        }

        StopAllCoroutines();
        coTimer = null;
        
        // Resets immediately, so the next show starts from the seller layout.
        if (mode == Mode.Craft)
        {
            AnimateCraftModeSwitch(Mode.Seller, false, immediate:true);
        }
    }

    private void OnSellButtonPressed()
    {
        // Validated again at press time, because trades may have changed since the caption was
        // set.
        sellButtonState.Validate();
        
        if (sellButtonState.IsLocked)
        {
            sellButtonState.ShowWarning();
            return;
        }

        OpenSellMenu();
    }

    private void OnCraftButtonClicked()
    {
        if (mode != Mode.Craft)
        {
            AnimateCraftModeSwitch(Mode.Craft, false);
        }
    }

    private void OnSellFromCraftButtonClicked()
    {
        if (mode == Mode.Craft)
        {
            AnimateCraftModeSwitch(Mode.Seller, false);
        }
    }

    private void OnCraftRewardFadeClicked()
    {
        traderCraftPanel.OnCraftRewardFadeClicked();
    }

    public void OnShowCompleted()
    {
        if (needSellMenu)
        {
            OpenSellMenu();
        }
    }

    /// <summary>
    /// In craft mode the sell menu opens only after the slide back to seller mode finishes, through
    /// the tween callback. Otherwise it opens at once.
    /// </summary>
    public void OpenSellMenu()
    {
        needSellMenu = false;

        void Present()
        {
            // SellMenu receives the items and car parts the player can sell, plus the sell
            // button's world center.
            MenuManager.Instance.Present<SellMenu>(m =>
                m.Init(
                    SellerManager.Instance.ItemsForSellToSeller,
                    SellerManager.Instance.CarPartsForSellToSeller,
                    ((RectTransform)buttonSell.transform).GetWorldCenter()
                )
            );
        }
        
        if (mode == Mode.Craft)
        {
            AnimateCraftModeSwitch(Mode.Seller, false, Present);
        }
        else
        {
            Present();
        }
    }
    
    private void UpdateSellButtonMaterialState()
    {
        sellButtonState.Validate();
        
        // Writes enabled only when it differs. The material replacement is active exactly while
        // the button is locked.
        if (sellButtonState.IsLocked != buttonSellMaterial.enabled)
        {
            buttonSellMaterial.enabled = sellButtonState.IsLocked;
        }
    }

    private void OnDestroy()
    {
        if (buttonSellMaterial.enabled)
        {
            buttonSellMaterial.enabled = false;
        }
    }

    /// <summary>
    /// Keeps parentMenu locked until onComplete runs. When immediate, the layout is set and
    /// onComplete runs synchronously, and callback is never invoked. Otherwise a 0.25 s tween runs,
    /// and callback follows onComplete.
    /// </summary>
    private void AnimateCraftModeSwitch(Mode newMode, bool disableTrader, Action callback = null, bool immediate = false)
    {
        string fpsSender = null;

        if (!immediate)
        {
            SoundManager.Instance.TryPlayOn<SoundsCommon>(m => m.MenuShow());
            
            // Asks for a high frame rate during the tween. OnKill pops it, and DOTween also kills
            // a tween after it completes, so each push is paired with a pop.
            fpsSender = GetType().Name + "_" + nameof(AnimateCraftModeSwitch);
            FpsManager.Instance.PushHighFps(fpsSender);
        }

        parentMenu.Lock();

        mode = newMode;
        selectorBalloons.ActiveSectionIndex = -1;

        // The craft panel is prepared and shown before it slides in. In seller mode it is hidden
        // only in onComplete, once the slide out has finished.
        if (mode == Mode.Craft)
        {
            traderCraftPanel.Clear();
            traderCraftPanel.gameObject.SetActive(true);
            traderCraftPanel.Init(parentMenu, craftRewardFade, craftMachinePart, craftMachine.GetComponent<Animator>());
        }

        Action onComplete = () =>
        {
            parentMenu.Unlock();

            if (mode == Mode.Craft)
            {
                selectorBalloons.ActiveSectionIndex = SectionBallonCraft;
            }
            else
            {
                selectorBalloons.ActiveSectionIndex = disableTrader ? SectionBallonHello : SectionBallonSell;
                traderCraftPanel.gameObject.SetActive(false);
            }
        };

        if (immediate)
        {
            SetCraftModeLerpValue(mode == Mode.Craft ? 1 : 0);
            onComplete();
        }
        else
        {
            // The tween runs from 0 to 1 into craft mode and from 1 to 0 back to seller mode. The
            // third DOTween.To argument is the end value, here 1 - initialValue.
            float initialValue = mode == Mode.Craft ? 0 : 1;
            var deltaValue = 1 - initialValue;
            
            DOTween.To(() => initialValue, v => SetCraftModeLerpValue(v), deltaValue, 0.25f).OnComplete(() =>
            {
                onComplete();
                callback?.Invoke();
            }).OnKill(() =>
            {
                if (!string.IsNullOrEmpty(fpsSender))
                {
                    FpsManager.Instance.PopFps(fpsSender);
                }
            });
        }

        // Applied in every mode. With the trader disabled, table section 1 is shown and the
        // background is hidden.
        selectorTableBottom.ActiveSectionIndex = disableTrader ? 1 : 0;
        backgroundColor.gameObject.SetActive(!disableTrader);
        if (disableTrader)
        {
            // Set after SetCraftModeLerpValue, so it replaces the 287 that the lerp wrote. Any
            // later lerp call overwrites it.
            mainLayoutElement.preferredHeight = 114;
        }
    }

    /// <summary>
    /// 0 is the seller layout and 1 the craft layout, and Mathf.Lerp clamps the value to that
    /// range. At 0.5, crates sit at -5.5 and the preferred height is 351.5.
    /// </summary>
    public void SetCraftModeLerpValue(float value)
    {
        ((RectTransform)traderCraftPanel.transform).SetAnchoredPosY(Mathf.Lerp(0, -61, value));
        bgCrates.SetAnchoredPosY(Mathf.Lerp(50, -61, value));
        craftMachine.rectTransform.SetAnchoredPosY(Mathf.Lerp(58, -61, value));
        ((RectTransform)guyImage.transform).SetAnchoredPosY(Mathf.Lerp(48, -72, value));
        mainLayoutElement.preferredHeight = Mathf.Lerp(287, 416, value);
    }

    /// <summary>
    /// Hides the balloons while crafting. The finish handler shows the craft balloon again.
    /// </summary>
    private void OnCraftAnimationStarted()
    {
        IsLocked = true;
        selectorBalloons.ActiveSectionIndex = -1;
    }

    private void OnCraftAnimationFinished()
    {
        IsLocked = false;
        selectorBalloons.ActiveSectionIndex = SectionBallonCraft;
    }

    /// <summary>
    /// Only raises the flag; the current and delta values are not read.
    /// </summary>
    private void OnCoinsChanged(int current, int delta)
    {
        NeedSyncOnHide = true;
    }
}
