/*
 * Builds and runs the scrollable shop window. Awake instantiates the trader content, the
 * open-boxes section, and the box and gold pack sections under one vertical layout. OnEnable
 * inserts a value pack block just below the trader whenever the active bundle is a random value
 * pack. Init stores the open state that Show reads to choose which section to scroll to, and it
 * can bounce the gold pack that covers a failed purchase. Buying a value pack collapses its block
 * with a tween and then rebuilds it, while opening a box makes Hide request a sync.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Discount;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class AssistantPackShopMenu : WindowMenu
{
    [SerializeField] private TextV2 caption;
    [SerializeField] private QuestRewardCard panelPrefab;
    [SerializeField] private List<Sprite> imagesBoxes;
    [SerializeField] private List<Sprite> goldImages;
    [SerializeField] private List<Sprite> valuePackImages;

    [SerializeField] private List<AssistantPackShopContent.ShopContent_relation> contentList;

    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private RectTransform wideMask;
    [SerializeField] private VerticalLayoutGroup scrollGroup;

    /// <summary>
    /// Delay in seconds before the value pack block starts to collapse after a purchase; the next
    /// two fields set the collapse duration and easing.
    /// </summary>
    [SerializeField] private float contentHideBeforeStart;
    [SerializeField] private float contentHideTimeHide;
    [SerializeField] private Ease contentHideEase;

    [SerializeField] private ShopMenuSection prefabShopMenuSection;
    [SerializeField] private RectTransform prefabContentHolder;
    [SerializeField] private TraderContent prefabTraderContent;
    [SerializeField] private OpenCasesSection prefabOpenCasesSection;
    [SerializeField] private RawImage craftRewardFade;

    public TraderContent TraderContent { get; private set; }

    /// <summary>
    /// Set when a box-opening menu is presented from here; Show clears it and Hide synchronizes
    /// only when it is set.
    /// </summary>
    private bool needSyncOnHide;

    /// <summary>
    /// Value pack content needed by the current active bundle, where none means no block.
    /// SpawnValuePack compares it with its previous value to decide whether to rebuild.
    /// </summary>
    private AssistantPackShopContent.ContentType  requireValuePack;
    private AssistantPackShopContent spawnedValuePack;

    private OpenState openState;
    private List<QuestRewardCard> currencyPanels = new List<QuestRewardCard>();

    private ShopMenuSection shopMenuCasesSection;
    private ShopMenuSection shopMenuGoldSection;
    private OpenCasesSection openCasesSection;

    private RectTransform valuePackContentHolder;
    private CanvasGroup valuePackContentCanvas;

    /// <summary>
    /// Optional cost the player could not pay; when the menu opens on Coins, the first gold pack
    /// covering the shortfall bounces.
    /// </summary>
    private QuestReward attemptedSpendAmount;
    /// <summary>
    /// Kept so FindCurrencyPackIndex searches the same pack list that the gold panels were built
    /// from, and indexes match.
    /// </summary>
    private Billing.ShopUtils.ShopPacks currencyPacks;

    /// <summary>
    /// Selects the section Show scrolls to; Show throws on any value outside its cases.
    /// </summary>
    public enum OpenState {
        Seller = 0,
        Items = 2,
        Coins = 3,
        Bottom = 4,
        ShopButton = 5,
        ValuePack = 6
    }

    protected override void Awake()
    {
        base.Awake();
        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        // The sections are added to the same layout group in a fixed order: trader, open-boxes,
        // boxes for sale, then gold. The value pack holder is inserted later, right after the
        // trader.
        TraderContent = Object.Instantiate(prefabTraderContent, scrollGroup.transform, false);
        TraderContent.gameObject.SetActive(true);

        openCasesSection = Object.Instantiate(prefabOpenCasesSection, scrollGroup.transform, false);
        openCasesSection.ButtonOpenClicked = TryOpenBox;
        shopMenuCasesSection = Object.Instantiate(prefabShopMenuSection, scrollGroup.transform, false);
        shopMenuCasesSection.Init(ShopMenuSection.SectionType.Boxes);
        SpawnShopPackPanels(Shop.Instance.LegendaryBoxesForIAP, shopMenuCasesSection.GroupPanels, imagesBoxes);

        shopMenuGoldSection = Object.Instantiate(prefabShopMenuSection, scrollGroup.transform, false);
        shopMenuGoldSection.Init(ShopMenuSection.SectionType.Gold);
        // When the premium currency is hidden, the gold panels show the billing coin packs instead
        // of the shop's currency packs.
        if (MoneyManager.Instance.IsCurrencyInvisible(InGameCurrencies.Prem))
            currencyPacks = Billing.ShopUtils.CoinPacksInfo;
        else
            currencyPacks = Shop.Instance.CoinPacksForCurrency;
        currencyPanels = SpawnShopPackPanels(currencyPacks, shopMenuGoldSection.GroupPanels, goldImages);
    }

    public void Init(OpenState openState, bool showSellMenu, QuestReward attemptedSpendAmount = null)
    {
        this.openState = openState;
        this.attemptedSpendAmount = attemptedSpendAmount;
        TraderContent.Init(this, craftRewardFade, showSellMenu);
    }

    /// <summary>
    /// Clears the holder, then builds one card per pack from the last index down to zero and
    /// reverses the list. Child order in the holder is therefore last pack first, while the
    /// returned list is indexed like the packs. Example: with 3 packs the children are 2,1,0 and
    /// the list is 0,1,2.
    /// </summary>
    private List<QuestRewardCard> SpawnShopPackPanels(Billing.ShopUtils.ShopPacks packs, LayoutGroup holder, List<Sprite> sprites) {
        for (int i = 0; i < holder.transform.childCount; i++)
            Destroy(holder.transform.GetChild(i).gameObject);
        List<QuestRewardCard> panels = new List<QuestRewardCard>();
        for (int cardIndex = packs.ElementCount - 1; cardIndex >= 0; cardIndex--) {
            QuestRewardCard card = Instantiate(panelPrefab);
            card.transform.SetParent(holder.transform, false);
            ShopCardRefresher shopCardRefresher = card.gameObject.AddComponent<ShopCardRefresher>();
            shopCardRefresher.Init(card, GetPackImage(sprites, cardIndex), packs, cardIndex);
            card.Init(shopCardRefresher);
            panels.Add(card);
        }
        panels.Reverse();
        return panels;
    }

    /// <summary>
    /// The back key does nothing here; the menu closes through the fullscreen close button wired in
    /// Awake.
    /// </summary>
    public override void OnBackKeyPressed()
    {
    }

    /// <summary>
    /// Only random value pack bundles get content; every other bundle category maps to none.
    /// </summary>
    private void UpdateRequireValuePack()
    {
        var bundleCategory = Shop.GetShopBundleCategory(Shop.Instance.ActiveValuePack);
        if (bundleCategory == Shop.ShopBundleCategory.RandomValuePack)
        {
            requireValuePack = AssistantPackShopContent.ContentType.valuePack;
        }
        else
        {
            requireValuePack = AssistantPackShopContent.ContentType.none;
        }
    }

    /// <summary>
    /// Keeps the value pack block in step with the active bundle. An existing block stays if the
    /// required content has not changed and is destroyed if it has. If content is needed and listed
    /// in contentList, the offer is logged as watched once. Any old holder is then replaced by a
    /// fresh holder containing the content prefab.
    /// </summary>
    private void SpawnValuePack()
    {
        // Captured before the update so that a change of required content can be detected.
        var prevRequireContent = requireValuePack;
        UpdateRequireValuePack();

        if (spawnedValuePack != null)
        {
            if (prevRequireContent != requireValuePack)
            {
                Destroy(spawnedValuePack.gameObject);
                spawnedValuePack = null;
            }
            else
            {
                return;
            }
        }

        if (requireValuePack == AssistantPackShopContent.ContentType.none)
        {
            return;
        }

        var c = contentList.FirstOrDefault(r => r.ContentType == requireValuePack);
        if (c == null)
        {
            Debug.LogWarning($"Deleted defined content but, content list not contains this key. Current content: {requireValuePack}");
            return;
        }

        // The watched flag on the current ValuePack discount limits the watch analytics event to
        // one send per discount.
        var saving = DiscountsManager.Instance.Services[ServiceTypes.ValuePack].Current;
        if (!saving.IsWatched)
        {
            Analytics.Instance.LogWatchOffer(Shop.Instance.ActiveValuePack);
            saving.IsWatched = true;
        }

        if (valuePackContentHolder != null)
        {
            // Deactivated first because Destroy only takes effect at the end of the frame, so the
            // old holder would still take layout space beside the new one.
            valuePackContentHolder.gameObject.SetActive(false);
            Destroy(valuePackContentHolder.gameObject);
        }

        valuePackContentHolder = Instantiate(prefabContentHolder, scrollGroup.transform, false);
        // Placing the holder at the trader's sibling index plus one makes the value pack block the
        // second entry in the scroll list.
        valuePackContentHolder.SetSiblingIndex(TraderContent.transform.GetSiblingIndex() + 1);
        valuePackContentCanvas = valuePackContentHolder.GetComponent<CanvasGroup>();
        valuePackContentHolder.gameObject.SetActive(true);

        // The content is parented to the holder so that CoHideContent can collapse and destroy
        // both together.
        spawnedValuePack = Instantiate(c.Content);
        spawnedValuePack.transform.SetParent(valuePackContentHolder.transform, false);
        spawnedValuePack.Init(requireValuePack);
    }

    private Sprite GetPackImage(List<Sprite> sprites, int index)
    {
        // A missing sprite is logged and yields null instead of throwing, so a short sprite list
        // still produces cards.
        if (sprites.Count > index)
            return sprites[index];
        Debug.LogWarning($"Not found image for pack with index {index}", this);
        return null;
    }

    public override void Show()
    {
        base.Show();
        needSyncOnHide = false;
        TraderContent.OnShow();
        Shop.Instance.ShopContentViewed();
        switch (openState)
        {
            case OpenState.Seller:
                // Seller asks for a second jump one frame later in case the layout was not built
                // on the first frame.
                StartCoroutine(CoSetScrollToTransform(TraderContent.transform, retryAfterFrame: true));
                break;
            case OpenState.ValuePack:
                StartCoroutine(CoSetScrollToTransform(valuePackContentHolder));
                break;
            case OpenState.Items:
                StartCoroutine(CoSetScrollToTransform(shopMenuCasesSection.transform));
                break;
            case OpenState.Coins:
                Action callback = null;
                // The bounce starts 0.3 s after the instant scroll has finished.
                if (attemptedSpendAmount != null)
                    callback = () => this.CallAfter(0.3f, () => HighlightCurrencyPack(attemptedSpendAmount));
                StartCoroutine(CoSetScrollToTransform(shopMenuGoldSection.transform, callback));
                break;
            case OpenState.Bottom:
                SetScrollToBottom();
                break;
            case OpenState.ShopButton:
                // On a repeat visit from the shop button, the menu scrolls to the trader only if
                // no packs await opening and the trader has an action; otherwise it scrolls to the
                // open-boxes section. On the first visit it jumps to the bottom, marks the shop as
                // viewed, and animates to the top over 2 s after a 0.5 s delay.
                if (Shop.Instance.IsViewedByShopButton)
                {
                    if (!Shop.Instance.HasUnopenedAssistantPacks && TraderContent.IsTraderActiveForAction)
                    {
                        StartCoroutine(CoSetScrollToTransform(TraderContent.transform));
                    }
                    else
                    {
                        StartCoroutine(CoSetScrollToTransform(openCasesSection.transform));
                    }
                }
                else
                {
                    SetScrollToBottom();
                    Shop.Instance.MarkAsViewedByShopButton();
                    ScrollToPosition(0, 2, delay: 0.5f);
                }
                break;
            default:
                throw new Exception("Unexpected scroll state at shop: " + openState);
        }                
    }

    public override void Hide()
    {
        base.Hide();
        TraderContent.OnHide();
        // Synchronizes only when a box was opened during this visit.
        if (needSyncOnHide)
            SyncManager.Instance.Synchronize(false);
    }

    public override void ShowCompleted()
    {
        base.ShowCompleted();
        TraderContent.OnShowCompleted();
    }

    private void OnEnable()
    {
        // Rebuilt on every enable so that a value pack change made while the menu was hidden is
        // picked up.
        SpawnValuePack();

        if (valuePackContentHolder != null)
        {
            valuePackContentHolder.gameObject.SetActive(requireValuePack != AssistantPackShopContent.ContentType.none);
        }
        caption.text = LocalizationManager.Instance.Get("gui.menu.shop.title");
        // Both handlers are removed again in OnDisable, so subscriptions stay paired for each
        // enable cycle.
        Game.Instance.ApplicationResumed += OnApplicationResumed;
        Shop.Instance.ShopBundleBought += OnShopBundleBought;
        // Prices are requested on enable and again each time the application resumes.
        Billing.StoreService.Instance.RequestPrices();
    }

    private void OnDisable()
    {
        if (valuePackContentHolder != null)
        {
            valuePackContentHolder.gameObject.SetActive(false);
        }

        Game.Instance.ApplicationResumed -= OnApplicationResumed;
        Shop.Instance.ShopBundleBought -= OnShopBundleBought;
    }

    private void OnApplicationResumed()
    {
        Billing.StoreService.Instance.RequestPrices();
    }

    /// <summary>
    /// Called from the open-boxes section. With no packs of this type, a legendary box scrolls to
    /// the boxes for sale and any other type shows a warning. Otherwise the opening menu is
    /// presented and a sync on hide is requested.
    /// </summary>
    private void TryOpenBox(Shop.Box boxType)
    {
        if (Shop.Instance.GetUnopenedAssistantPacksCount(boxType) == 0)
        {
            if (boxType == Shop.Box.LegBox)
            {
                ScrollToTransform(shopMenuCasesSection.transform);
            }
            else
            {
                WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get("gui.menu.shop.warning.noBoxes"));
            }
        }
        else
        {
            MenuManager.Instance.Present<AssistantPackOpenMenu>((m) => m.Init(boxType));
            needSyncOnHide = true;
        }
    }

    private void OnShopBundleBought(Shop.ShopBundleType bundle)
    {
        // Only random value pack purchases matter, and nothing is collapsed when no block is
        // shown.
        if (Shop.GetShopBundleCategory(bundle) == Shop.ShopBundleCategory.RandomValuePack)
        {
            if (requireValuePack == AssistantPackShopContent.ContentType.none)
                return;

            // After the collapse, SpawnValuePack reads the current active bundle and builds the
            // next offer, if there is one.
            StartCoroutine(CoHideContent(spawnedValuePack, valuePackContentHolder, valuePackContentCanvas, () =>
            {
                SpawnValuePack();
            }));
        }
    }

    /// <summary>
    /// Скрыть панельку после покупки
    /// </summary>
    private IEnumerator CoHideContent(AssistantPackShopContent content, RectTransform contentHolder, CanvasGroup canvasGroup, Action callback)
    {
        // The menu stays locked through the whole collapse and is unlocked only after the callback
        // has run.
        Lock();

        var contentTransform = (RectTransform) content.transform;
        var contentWidth = contentTransform.rect.width;
        var contentHeight = contentTransform.rect.height;

        var scrollTransform = (RectTransform) scrollGroup.transform;
        var manualMask = contentHolder.GetComponent<RectMask2DManual>();
        manualMask.enabled = true;

        // The holder's layout group is turned off and its layout element pinned to the content's
        // size. This lets the holder's preferred height be tweened to zero on its own while the
        // manual mask clips the shrinking content.
        var contentGroup = contentHolder.GetComponent<VerticalLayoutGroup>();
        contentGroup.enabled = false;

        var contentLayoutElement = contentHolder.GetComponent<LayoutElement>();
        contentLayoutElement.preferredWidth = contentWidth;
        contentLayoutElement.preferredHeight = contentHeight;

        yield return new WaitForSeconds(contentHideBeforeStart);

        content.PrepareToHide();
        // The scroll moves up by the removed height but never below 0, so what is visible stays
        // put. Example: anchored y 500 and height 300 give 200, while y 100 gives 0.
        var scrollTransformTargetAnchorPosY = Math.Max(0, scrollTransform.anchoredPosition.y - contentHeight);
        var duration = contentHideTimeHide;
        var s = DOTween.Sequence().SetEase(contentHideEase)
            .Insert(0, contentLayoutElement.DOPreferredSize(new Vector2(contentLayoutElement.preferredWidth, 0), duration))
            .Insert(0, scrollTransform.DOAnchorPosY(scrollTransformTargetAnchorPosY, duration))
            .OnComplete(() => canvasGroup.alpha = 0);

        yield return s.WaitForCompletion();

        // The holder's settings are restored before it is destroyed; -1 clears the pinned
        // preferred sizes and the alpha returns to 1.
        manualMask.enabled = false;
        contentGroup.enabled = true;
        contentLayoutElement.preferredWidth = -1;
        contentLayoutElement.preferredHeight = -1;
        contentHolder.gameObject.SetActive(false);
        canvasGroup.alpha = 1f;
        Destroy(contentHolder.gameObject);
        callback();

        Unlock();
    }

    void SetScrollToTop()
    {
        scrollRect.verticalNormalizedPosition = 1f;
    }

    void SetScrollToBottom()
    {
        scrollRect.verticalNormalizedPosition = 0;
    }

    /// <summary>
    /// If the value pack holder has no height yet, it waits one frame for layout before jumping
    /// instantly to the target. With retryAfterFrame and no earlier wait, it jumps once more a
    /// frame later. The callback runs after the last jump.
    /// </summary>
    IEnumerator CoSetScrollToTransform(Transform t, Action callback = null, bool retryAfterFrame = false)
    {
        var waited = false;
        if (null != valuePackContentHolder)
        {
            if (valuePackContentHolder.sizeDelta.y <= 0)
            {
                waited = true;
                yield return null;
            }
        }
        ScrollToTransform(t, 0);
        if (retryAfterFrame && !waited) {
            yield return null;
            ScrollToTransform(t, 0);
        }
        callback?.Invoke();
    }

    void OnCasesScrollButtonClick()
    {
        ScrollToTransform(shopMenuCasesSection.transform);
    }

    void OnGoldScrollButtonClick()
    {
        ScrollToGold();
    }

    public void ScrollToGold(QuestReward attemptedSpendAmount = null)
    {
        Action callbackAfterAnimation = null;
        if (attemptedSpendAmount != null)
            callbackAfterAnimation = () => HighlightCurrencyPack(attemptedSpendAmount);

        ScrollToTransform(shopMenuGoldSection.transform, callbackAfterAnimation: callbackAfterAnimation);
    }

    /// <summary>
    /// Прокрутить к определённому элементу
    /// </summary>
    void ScrollToTransform(Transform targetTransform, float duration = 0.4f, Action callbackAfterAnimation = null)
    {
        var targetRectTransform = (RectTransform)targetTransform;
        var scrollRectTransform = (RectTransform)scrollGroup.transform;

        Vector3[] corners = new Vector3[4];
        targetRectTransform.GetWorldCorners(corners);

        // World corners 0 and 1 are bottom-left and top-left, so their midpoint is the target's
        // vertical centre. Its local y is negated because ScrollToPosition takes a downward
        // distance.
        Vector3 blockCenter = (corners[0] + corners[1]) / 2;
        Vector3 blockCenterInRootTransform = scrollRectTransform.InverseTransformPoint(blockCenter);

        ScrollToPosition(-blockCenterInRootTransform.y, duration, callbackAfterAnimation);
    }

    /// <summary>
    /// Centres targetY in the viewport by subtracting half the mask height, then clamps the result
    /// to [0, content height minus mask height]. Example: mask 800, content 3000 and targetY 2900
    /// give 2500, which is clamped to 2200. A zero duration sets the position instantly, without a
    /// lock or callback.
    /// </summary>
    void ScrollToPosition(float targetY, float duration, Action callbackAfterAnimation = null, float delay = 0)
    {
        var maskRectTransform = (RectTransform)scrollRect.transform;
        var maskHeight = maskRectTransform.rect.height;
        var targetPosition = targetY - maskHeight / 2;

        var minY = 0f;
        var maxY = scrollRect.content.rect.height - maskHeight;
        if (targetPosition > maxY)
        {
            targetPosition = maxY;
        }
        if (targetPosition < minY)
        {
            targetPosition = minY;
        }
        if (duration == 0)
        {
            scrollRect.content.SetAnchoredPosY(targetPosition);
            return;
        }
        Lock();
        FpsManager.Instance.PushHighFps("shopMenu_ScrollToPosition");
        var seq = DOTween.Sequence();

        if (delay > 0)
            seq.AppendInterval(delay);

        seq.Append(scrollRect.content.DOAnchorPosY(targetPosition, duration)
            .SetEase(Ease.InOutQuart))
            .OnComplete(() =>
            {
                Unlock();
                callbackAfterAnimation?.Invoke();
            })
            .OnKill(() => FpsManager.Instance.PopFps("shopMenu_ScrollToPosition"));
    }

    public Image GetBoxImage(Shop.Box boxType)
    {
        return openCasesSection.GetBoxImage(boxType);
    }

    private void HighlightCurrencyPack(QuestReward attemptedSpendAmount)
    {
        // The shortfall is the cost minus the current balance. Example: a cost of 500 with 120
        // owned needs 380.
        var currentAmount = MoneyManager.Instance.CurrencyAmount(attemptedSpendAmount.CurrencyType);
        var need = attemptedSpendAmount.CurrencyAmount;
        var needAmount = need - currentAmount;
        var packIndex = FindCurrencyPackIndex(attemptedSpendAmount.CurrencyType, needAmount);
        var success = packIndex >= 0;
        if (!success)
            return;

        currencyPanels[packIndex].DoJumpAnimation(true);
    }

    /// <summary>
    /// Scans the packs in index order and returns the first whose amount covers the need; the scan
    /// stops before the last index. It returns -1 only when there are no packs. Example: amounts
    /// 100, 500, 1200 give index 1 for a need of 380 and index 2 for a need of 5000.
    /// </summary>
    private int FindCurrencyPackIndex(InGameCurrencies currencyType, int needAmount)
    {
        if (currencyPacks.ElementCount <= 0) {
            return -1;
        }

        // в случае если нет необходимой сборки, возвращает последнюю
        int i = 0;
        for (int maxIndex = currencyPacks.ElementCount - 1; i < maxIndex; i++) {
            var pack = currencyPacks.GetRewardByIndex(i);
            if (pack.CurrencyAmount >= needAmount)
                break;
        }
        return i;
    }

    public void ShowSellMenu()
    {
        TraderContent.OpenSellMenu();
    }

    public override void SaveState(out Action<CommonMenu> initializer, out Action<CommonMenu> actionAfterPresent, out bool stopSavingState)
    {
        // A restored menu always reopens on the seller section with the sell menu closed, whatever
        // state it was left in.
        initializer = m => ((AssistantPackShopMenu)m).Init(OpenState.Seller, false);
        actionAfterPresent = null;
        stopSavingState = true;
    }
}
