/*
 * Builds a vertically scrolling shop window. Awake clears the scroll group and stacks several
 * parts in order: trader content, an offer section, a tickets section, a deals section, and box,
 * prem and gold product sections, with spacer objects between them. Each section is recorded in
 * sectionInfos by its section type. Init stores which part Show should scroll to, and optionally a
 * spend amount whose matching currency pack is highlighted after scrolling. While enabled, the
 * menu listens for resume, product and price events and recomputes each pack's discount against
 * the first card of its section. Group visibility follows manager state, and animated scrolls lock
 * the menu and hold high FPS until the tween ends.
 */
using DG.Tweening;
using MEC;
using Newtonsoft.Json;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class ShopMenu : WindowMenu
{
    /// <summary>
    /// Selects the scroll target used by Show; Coins, Prem and Tickets map to currency sections
    /// through GetSectionInfoForOpenState.
    /// </summary>
    public enum OpenState
    {
        Seller,
        Items,
        Coins,
        Prem,
        Tickets,
        Bottom,
        ShopButton,
    }

    /// <summary>
    /// Pairs a spawned section with its product category and cards. Cards is null for the offer and
    /// deals sections, which is why OnProductPriceReceived checks it before computing discounts.
    /// </summary>
    private class SectionInfo
    {
        public SectionInfo(ShopMenuSection section, ProductId.ProductCategory category, List<QuestRewardCard> cards)
        {
            Section = section;
            Category = category;
            Cards = cards;
        }

        public ShopMenuSection Section { get; set; }
        public ProductId.ProductCategory Category { get; set; }
        public List<QuestRewardCard> Cards { get; set; }
    }

    /// <summary>
    /// Key pushed to and popped from FpsManager around each animated scroll, so both calls must use
    /// the same string.
    /// </summary>
    private const string HIGH_FPS_REASON = "shopMenu_ScrollToPosition";
    
    [SerializeField]
    private QuestRewardCard panelPrefab = null;
    [SerializeField]
    private List<AssistantPackShopContent.ShopContent_relation> contentList = null;
    [SerializeField]
    private ScrollRect scrollRect = null;
    [SerializeField]
    private VerticalLayoutGroup scrollGroup = null;
    /// <summary>
    /// Seconds CoHideContent waits after freezing the holder's size and before collapsing it.
    /// </summary>
    [SerializeField]
    private float contentHideBeforeStart;
    [SerializeField]
    private float contentHideTimeHide;
    [SerializeField]
    private Ease contentHideEase;
    [SerializeField]
    private ShopMenuSection prefabShopMenuSection = null;
    [SerializeField]
    private RectTransform prefabContentHolder = null;
    [SerializeField]
    private TraderContent prefabTraderContent = null;
    [SerializeField]
    private ImageWithoutTexture craftRewardFade = null;
    [SerializeField]
    private OfferContent prefabOfferContent = null;

    public TraderContent TraderContent { get; private set; }

    /// <summary>
    /// Dictionary.Add throws on a repeated key, so each section type can be added only once; Awake
    /// does this a single time.
    /// </summary>
    private Dictionary<ShopMenuSection.SectionType, SectionInfo> sectionInfos = new Dictionary<ShopMenuSection.SectionType, SectionInfo>();

    /// <summary>
    /// Each of these lists holds a spacer followed by its section, and they are shown or hidden
    /// together as a group.
    /// </summary>
    private List<RectTransform> sellerDealsElements = new List<RectTransform>();
    private List<RectTransform> offerElements = new List<RectTransform>();
    private List<RectTransform> ticketsElements = new List<RectTransform>();
    
    /// <summary>
    /// Written by Init and read only by Show; left at its default (Seller) if Init was never
    /// called.
    /// </summary>
    private OpenState openState;
    private QuestReward attemptedSpendAmount;
    private SellerDealsUI sellerDealsUI;
    private OfferContent offerContent;
    /// <summary>
    /// Offer activity seen at the previous UpdateOfferContentState call, used to tell a new offer
    /// from a removed or replaced one.
    /// </summary>
    private bool lastOfferActiveState;
    private Product lastActiveOffer;

    public override MenuManager.Bar RequiredFrontBars => MenuManager.Bar.CoinsBar | MenuManager.Bar.PremBar | MenuManager.Bar.TicketBar;

    /// <summary>
    /// Throws for any currency other than Coins, Prem or Tickets, so callers cannot pass other
    /// currency values.
    /// </summary>
    private static OpenState GetOpenStateFromCurrency(InGameCurrencies type)
    {
        switch (type)
        {
            case InGameCurrencies.Coins:
                return OpenState.Coins;

            case InGameCurrencies.Prem:
                return OpenState.Prem;

            case InGameCurrencies.Tickets:
                return OpenState.Tickets;

            default:
                throw new Exception();
        }
    }

    /// <summary>
    /// Offer and any unlisted section type map to None, which leaves them with no products in
    /// SpawnShopPackPanels.
    /// </summary>
    private static ProductId.ProductCategory GetProductCategoryFromSectionType(ShopMenuSection.SectionType sectionType)
    {
        switch (sectionType)
        {
            case ShopMenuSection.SectionType.Deals:
                return ProductId.ProductCategory.Deals;

            case ShopMenuSection.SectionType.Boxes:
                return ProductId.ProductCategory.OneShopBox;

            case ShopMenuSection.SectionType.Prem:
                return ProductId.ProductCategory.PremPack;

            case ShopMenuSection.SectionType.Gold:
                return ProductId.ProductCategory.CoinPack;

            case ShopMenuSection.SectionType.Tickets:
                return ProductId.ProductCategory.Tickets;

            default:
                return ProductId.ProductCategory.None;
        }
    }

    /// <summary>
    /// Every Add call parents its object as the last child of the layout group, so the call order
    /// here is the on-screen top-to-bottom order.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        
        // Removes whatever children the prefab already had, so only the objects created below
        // remain in the scroll group.
        TransformExtensions.DestroyChildren(scrollGroup.transform);
        TraderContent = Instantiate(prefabTraderContent, scrollGroup.transform, false);
        TraderContent.gameObject.SetActive(true);

        AddOfferSection();
        AddTicketsSection();
        AddDealsSection();
        AddDefaultSpace();

        AddSection(ShopMenuSection.SectionType.Boxes);

        AddDefaultSpace();
        AddSection(ShopMenuSection.SectionType.Prem);

        AddDefaultSpace();
        AddSection(ShopMenuSection.SectionType.Gold);
    }

    public void Init(OpenState openState, bool showSellMenu)
    {
        this.openState = openState;
        TraderContent.Init(this, craftRewardFade, showSellMenu);
    }

    /// <summary>
    /// Stores the spend amount before delegating, so Show can highlight the pack that covers the
    /// shortfall.
    /// </summary>
    public void Init(InGameCurrencies currencyType, bool showSellMenu, QuestReward attemptedSpendAmount = null)
    {
        this.attemptedSpendAmount = attemptedSpendAmount;
        Init(GetOpenStateFromCurrency(currencyType), showSellMenu);
    }

    /// <summary>
    /// Re-evaluates the offer (as not bought) and the tickets visibility on every focus, since both
    /// depend on manager state that can change while the menu is away.
    /// </summary>
    public override void Focus()
    {
        base.Focus();
        
        TraderContent.OnFocus();

        UpdateOfferContentState(false);
        UpdateTicketsSectionVisibility();
    }
    
    private RectTransform AddDefaultSpace()
    {
        return AddSpace(5);
    }

    /// <summary>
    /// Creates an empty RectTransform whose LayoutElement asks the vertical layout for the given
    /// height; for example, a height of 5 produces an object named "Space5".
    /// </summary>
    private RectTransform AddSpace(int height)
    {
        GameObject space = new GameObject("Space" + height, typeof(RectTransform));
        LayoutElement layoutElement = space.AddComponent<LayoutElement>();
        layoutElement.preferredHeight = height;
        space.transform.SetParent(scrollGroup.transform, false);

        return (RectTransform)space.transform;
    }

    /// <summary>
    /// The offer section is registered with category None and null cards, so price events and
    /// discount display skip it; its content is filled by OfferContent instead.
    /// </summary>
    private void AddOfferSection()
    {
        offerElements.Clear();
        
        // The spacer must stay first in this list, because CoHideOffer and CoSwitchOffer read
        // offerElements[0] for the LayoutElement they animate.
        offerElements.Add(AddDefaultSpace());
        
        const ShopMenuSection.SectionType sectionType = ShopMenuSection.SectionType.Offer;
        ShopMenuSection section = Instantiate(prefabShopMenuSection, scrollGroup.transform, false);
        section.Init(sectionType);
        
        offerContent = Instantiate(prefabOfferContent, section.ContentHolder);
        // A finished bundle purchase re-runs UpdateOfferContentState with wasBought true, which
        // triggers the switch or hide animation.
        offerContent.ShopBundleBuyCompleted += OnShopBundleBuyCompleted;

        SectionInfo sectionInfo = new SectionInfo(section, ProductId.ProductCategory.None, null);
        sectionInfos.Add(sectionType, sectionInfo);

        section.gameObject.AddComponent<NewIndicator>().Init(NewIndicator.Mode.ResetOnEnableAndDisplayUntilDisabled, "ShopBundleOffer", section.ImageNewTransform);
        
        offerElements.Add((RectTransform)section.transform);
    }

    private void OnShopBundleBuyCompleted()
    {
        UpdateOfferContentState(true);
    }

    /// <summary>
    /// Deals cards come from SellerDealsUI rather than SpawnShopPackPanels, so the section keeps
    /// null cards; its visibility follows seller unlocking in OnSellerLockingChanged.
    /// </summary>
    private void AddDealsSection()
    {
        sellerDealsElements.Clear();
        
        sellerDealsElements.Add(AddDefaultSpace());
        
        const ShopMenuSection.SectionType sectionType = ShopMenuSection.SectionType.Deals;
        ShopMenuSection section = Instantiate(prefabShopMenuSection, scrollGroup.transform, false);
        section.Init(sectionType);

        sellerDealsUI = new SellerDealsUI();
        sellerDealsUI.Init(section, panelPrefab, null);

        SectionInfo sectionInfo = new SectionInfo(section, ProductId.ProductCategory.Deals, null);
        sectionInfos.Add(sectionType, sectionInfo);

        section.gameObject.AddComponent<NewIndicator>().Init(NewIndicator.Mode.ResetOnEnableAndDisplayUntilDisabled, "SellerDeals", section.ImageNewTransform);

        sellerDealsElements.Add((RectTransform)section.transform);
    }

    /// <summary>
    /// Two spacers are created, but only the first goes into ticketsElements, so the second stays
    /// active when the tickets group is hidden.
    /// </summary>
    private void AddTicketsSection()
    {
        ticketsElements.Clear();
        
        ticketsElements.Add(AddDefaultSpace());
        AddDefaultSpace();
        ShopMenuSection section = AddSection(ShopMenuSection.SectionType.Tickets);
        section.gameObject.AddComponent<NewIndicator>().Init(NewIndicator.Mode.ResetOnEnableAndDisplayUntilDisabled, "Tickets", section.ImageNewTransform);
        
        ticketsElements.Add((RectTransform)section.transform);
    }

    /// <summary>
    /// Spawns a section, fills it with one card per product of the mapped category, and registers
    /// it; this is the only path that gives a section a non-null Cards list.
    /// </summary>
    private ShopMenuSection AddSection(ShopMenuSection.SectionType sectionType)
    {
        ShopMenuSection section = Instantiate(prefabShopMenuSection, scrollGroup.transform, false);
        section.Init(sectionType);

        ProductId.ProductCategory category = GetProductCategoryFromSectionType(sectionType);
        List<QuestRewardCard> cards = SpawnShopPackPanels(sectionType, section);

        SectionInfo sectionInfo = new SectionInfo(section, category, cards);
        sectionInfos.Add(sectionType, sectionInfo);

        return section;
    }

    /// <summary>
    /// Hard cast: box cards get a QuestRewardCardRefresher instead, so calling this on such a card
    /// throws InvalidCastException.
    /// </summary>
    private ShopCardRefresher GetRefresherForCard(QuestRewardCard card)
    {
        return (ShopCardRefresher)card.Refresher;
    }

    /// <summary>
    /// Uses the first card as the price baseline and sets a discount percentage on each later card;
    /// the first card itself never receives SetDiscount. An empty Cards list makes Cards[0] throw.
    /// </summary>
    private void DisplayDiscountsForSection(ShopMenuSection.SectionType sectionType)
    {
        SectionInfo sectionInfo = sectionInfos[sectionType];
        
        QuestRewardCard firstCard = sectionInfo.Cards[0];
        Product product = GetRefresherForCard(firstCard).Product;
        float price = product.Cost.RawCost;
        
        // Because there was problems with price finding or discount calculations before
        if (price <= 0f)
            return;
        
        // Currency granted per unit of price for the baseline pack; for example, 100 coins for a
        // price of 1.00 gives 100.
        float currencyPerCostUnit = product.Reward.CurrencyAmount / price;
        
        if (currencyPerCostUnit <= 0f)
            return;

        for (int i = 1; i < sectionInfo.Cards.Count; i++)
        {
            QuestRewardCard card = sectionInfo.Cards[i];
            ShopCardRefresher refresher = GetRefresherForCard(card);
            Product curProduct = refresher.Product;
            float curPrice = curProduct.Cost.RawCost;
            float curCurrency = curProduct.Reward.CurrencyAmount;

            float discountPercent;
            // A later pack without a positive price cannot be compared, so it shows no discount.
            if (curPrice <= 0f)
            {
                discountPercent = 0f;
            }
            else
            {
                // The price this pack would have at the baseline rate, compared with its real
                // price. Example: 550 coins for 5.00 against a 100-per-unit base gives 5.5, then 5
                // / 5.5 ≈ 0.909, which is about a 9.1% discount.
                float curCostPerBase = curCurrency / currencyPerCostUnit;
                float costPerBase = curPrice / curCostPerBase;

                discountPercent = (1f - costPerBase) * 100;
            }
            
            // A pack worse than the baseline would give a negative value, so it is shown as zero.
            if (discountPercent < 0)
                discountPercent = 0;

            refresher.SetDiscount(discountPercent);
        }

    }

    /// <summary>
    /// Works in three passes: instantiate one card per product, let the section lay them out (Clear
    /// with the count, AddCard, then OnLastCardAdded), and only then attach refreshers. The
    /// returned list keeps product order, which HighlightCurrencyPack relies on when it indexes
    /// Cards.
    /// </summary>
    private List<QuestRewardCard> SpawnShopPackPanels(ShopMenuSection.SectionType sectionType, ShopMenuSection section)
    {
        List<QuestRewardCard> packs = new List<QuestRewardCard>();

        ProductId.ProductCategory category = GetProductCategoryFromSectionType(sectionType);
        List<Product> products = ProductsManager.Instance.GetProducts(category);

        // Pack up
        for (int i = 0; i < products.Count; i++)
        {
            Product product = products[i];
            QuestRewardCard panel = Instantiate(panelPrefab);
            panel.name = panel.name + " " + product.Id;
            packs.Add(panel);
        }

        section.Clear(packs.Count);
        
        foreach (QuestRewardCard panel in packs)
        {
            section.AddCard(panel);
        }

        section.OnLastCardAdded();

        // Init panels
        for (int i = 0; i < packs.Count; i++)
        {
            QuestRewardCard panel = packs[i];
            Product product = products[i];
            
            // One-shop box rewards use a plain QuestRewardCardRefresher; every other product gets
            // a ShopCardRefresher component carrying the product sprite.
            if (product.Reward.IsOneShopBox())
            {
                QuestRewardCardRefresher refresher = new QuestRewardCardRefresher();
                refresher.Init(panel, 0, product, false, false);
                panel.Init(refresher);
                continue;
            }
            
            ShopCardRefresher shopCardRefresher = panel.gameObject.AddComponent<ShopCardRefresher>();

            Sprite sprite = ProductsManager.GetSpriteForProduct(product);
            shopCardRefresher.Init(panel, 0, product, sprite);
            panel.Init(shopCardRefresher);
        }

        return packs;
    }

    /// <summary>
    /// Back navigation is ignored while the trader content reports itself locked.
    /// </summary>
    public override void OnBackKeyPressed()
    {
        if(!TraderContent.IsLocked)
            base.OnBackKeyPressed();
    }

    /// <summary>
    /// Falls back to the last sprite when the index is past the end; an empty list makes that
    /// fallback throw.
    /// </summary>
    private Sprite GetPackImage(List<Sprite> sprites, int index)
    {
        if(index < sprites.Count)
            return sprites[index];

        Debug.LogWarning("Not found image for pack with index " + index, this);
        return sprites[sprites.Count - 1];
    }

    /// <summary>
    /// The trader and deals parts receive their show hooks first, then the scroll target is chosen
    /// from openState.
    /// </summary>
    public override void Show()
    {
        base.Show();

        TraderContent.OnShow();
        sellerDealsUI.OnShow();

        switch (openState)
        {
            case OpenState.Seller:
                this.RunCoroutineOnGameObject(CoSetScrollToTransform(TraderContent.transform));
                break;

            case OpenState.Items:
                this.RunCoroutineOnGameObject(CoSetScrollToTransform(GetSection(ShopMenuSection.SectionType.Boxes).transform));
                break;

            case OpenState.Coins:
            case OpenState.Prem:
            case OpenState.Tickets:
                ShopMenuSection section = GetSectionInfoForOpenState(openState).Section;
                Action callback = null;
                if (attemptedSpendAmount != null)
                    callback = () => { this.CallAfter(0.3f, () => HighlightCurrencyPack(attemptedSpendAmount)); };
                this.RunCoroutineOnGameObject(CoSetScrollToTransform(section.transform, callback));
                break;

            case OpenState.Bottom:
                SetScrollToBottom();
                break;
            
            // On the first visit through the shop button, the view jumps to the bottom and then
            // scrolls to the top over 2 s after a 0.5 s delay; position 0 clamps to the top edge.
            // Later visits fall through the remaining branches in order.
            case OpenState.ShopButton:
                if (!Shop.Instance.IsViewedByShopButton)
                {
                    SetScrollToBottom();
                    Shop.Instance.MarkAsViewedByShopButton();
                    ScrollToPosition(0f, 2f, null, 0.5f);
                }
                else if (SellerManager.Instance.IsSellerUnlocked && !SellerManager.Instance.DidAnimateNewDeals)
                {
                    SellerManager.Instance.DidAnimateNewDeals = true;
                    this.RunCoroutineOnGameObject(CoAnimateNewDeals());
                }
                else if(!Shop.Instance.HasUnopenedAssistantPacks && TraderContent.IsTraderActiveForAction)
                {
                    this.RunCoroutineOnGameObject(CoSetScrollToTransform(TraderContent.transform));
                }
                else
                {
                    this.RunCoroutineOnGameObject(CoSetScrollToTransform(GetSection(ShopMenuSection.SectionType.Boxes).transform));
                }
                
                break;

            default:
                // Any state not handled above stops Show with an exception naming that state.
                throw new Exception("Unexpected scroll state at shop: " + openState);
        }
    }

    /// <summary>
    /// Starts the trader's new-deals animation and then waits for the scroll to the trader content.
    /// </summary>
    private IEnumerator<float> CoAnimateNewDeals()
    {
        TraderContent.AnimateNewDeals();
        yield return Timing.WaitFor(CoSetScrollToTransform(TraderContent.transform));
    }

    public override void Hide()
    {
        base.Hide();

        TraderContent.OnHide();
        sellerDealsUI.OnHide();
    }

    public override void ShowCompleted()
    {
        base.ShowCompleted();

        TraderContent.OnShowCompleted();
        sellerDealsUI.OnShowCompleted();
    }

    /// <summary>
    /// Prices are requested on every enable, and discounts are computed at once from the current
    /// prices; later price arrivals refresh them through OnProductPriceReceived.
    /// </summary>
    private void OnEnable()
    {
        Game.Instance.ApplicationResumed += OnApplicationResumed;
        ProductsManager.Instance.ProductProvided += OnProductProvided;
        ProductsManager.Instance.PriceReceived += OnProductPriceReceived;
        
        Billing.StoreService.Instance.RequestPrices();
        
        DisplayDiscounts();

        FeaturesLocker.Instance.RequireCheckLocking[FeaturesLocker.FeatureTypes.Seller] += OnSellerLockingChanged;
        // Applies the current seller lock state immediately, since the subscription above only
        // reacts to future changes.
        OnSellerLockingChanged();
        
        sellerDealsUI.Enabled();
    }
    
    /// <summary>
    /// Undoes exactly the subscriptions made in OnEnable, so the handlers never run while the menu
    /// is disabled.
    /// </summary>
    private void OnDisable()
    {
        sellerDealsUI.Disabled();

        Game.Instance.ApplicationResumed -= OnApplicationResumed;
        ProductsManager.Instance.ProductProvided -= OnProductProvided;
        ProductsManager.Instance.PriceReceived -= OnProductPriceReceived;
        
        FeaturesLocker.Instance.RequireCheckLocking[FeaturesLocker.FeatureTypes.Seller] -= OnSellerLockingChanged;
    }
    
    private void OnApplicationResumed()
    {
        Billing.StoreService.Instance.RequestPrices();
    }

    private ShopMenuSection GetSection(ShopMenuSection.SectionType sectionType)
    {
        return sectionInfos[sectionType].Section;
    }

    /// <summary>
    /// Freezes the holder at the content's current size, disables its layout group and enables its
    /// mask, then tweens the height to zero while scrolling up by the same amount. Afterwards it
    /// restores the layout settings, destroys the holder and runs the callback. The menu stays
    /// locked for the whole sequence.
    /// </summary>
    private IEnumerator CoHideContent(AssistantPackShopContent content, RectTransform contentHolder, CanvasGroup canvasGroup, Action callback)
    {
        Lock();

        RectTransform contentTransform = (RectTransform)content.transform;
        float contentWidth = contentTransform.rect.width;
        float contentHeight = contentTransform.rect.height;
        RectTransform scrollTransform = (RectTransform)scrollGroup.transform;
        RectMask2DManual manualMask = contentHolder.GetComponent<RectMask2DManual>();
        manualMask.enabled = true;
        VerticalLayoutGroup contentGroup = contentHolder.GetComponent<VerticalLayoutGroup>();
        contentGroup.enabled = false;
        LayoutElement contentLayoutElement = contentHolder.GetComponent<LayoutElement>();
        contentLayoutElement.preferredWidth = contentWidth;
        contentLayoutElement.preferredHeight = contentHeight;

        yield return new WaitForSeconds(contentHideBeforeStart);

        content.PrepareToHide();

        // Scrolls up by the removed height but never past the top; for example, 300 − 120 gives
        // 180, while 80 − 120 clamps to 0.
        float newScrollY = Math.Max(0f, scrollTransform.anchoredPosition.y - contentHeight);
        float duration = contentHideTimeHide;

        Sequence sequence = DOTween.Sequence().SetEase(contentHideEase)
            .Insert(0f, contentLayoutElement.DOPreferredSize(new Vector2(contentLayoutElement.preferredWidth,0f), duration))
            .Insert(0f, scrollTransform.DOAnchorPosY(newScrollY, duration))
            .OnComplete(() => canvasGroup.alpha = 0f);

        yield return sequence.WaitForCompletion();

        manualMask.enabled = false;
        contentGroup.enabled = true;
        // A value of -1 clears the LayoutElement preference, returning sizing to the layout group.
        contentLayoutElement.preferredWidth = -1f;
        contentLayoutElement.preferredHeight = -1f;

        contentHolder.gameObject.SetActive(false);
        canvasGroup.alpha = 1f;
        Destroy(contentHolder.gameObject);

        callback();
        Unlock();
    }

    private void SetScrollToTop()
    {
        scrollRect.verticalNormalizedPosition = 1f;
    }

    private void SetScrollToBottom()
    {
        scrollRect.verticalNormalizedPosition = 0f;
    }

    /// <summary>
    /// A zero-height target means its layout is not built yet, so the scroll is retried one frame
    /// later. The second attempt's result is ignored, and the callback runs either way.
    /// </summary>
    private IEnumerator<float> CoSetScrollToTransform(Transform t, Action callback = null)
    {
        if (!ScrollToTransform(t, 0f))
        {
            yield return Timing.WaitForFrame;
            ScrollToTransform(t, 0f);
        }

        if (callback != null)
            callback();
    }

    /// <summary>
    /// Skipped while the craft reward fade is showing, while the sell menu is the current
    /// normal-priority menu, or while this menu is locked.
    /// </summary>
    public void ScrollToCurrency(InGameCurrencies currencyType)
    {
        if (!craftRewardFade.isActiveAndEnabled
            && !(MenuManager.Instance.GetCurrentMenu(MenuManager.MenuPriority.Normal) is SellMenu)
            && !Locked)
            ScrollToTransform(GetSectionInfoForCurrency(currencyType).Section.transform);
    }

    /// <summary>
    /// Unlike the other overload, this one has no guard and animates for 0.4 s before highlighting
    /// the pack.
    /// </summary>
    public void ScrollToCurrency(QuestReward attemptedSpendAmount)
    {
        Action callback = () => { HighlightCurrencyPack(attemptedSpendAmount); };
        ScrollToTransform(GetSectionInfoForCurrency(attemptedSpendAmount.CurrencyType).Section.transform, 0.4f, callback);
    }

    /// <summary>
    /// World corner 0 is bottom-left and corner 2 is top-right, so their y difference is the
    /// on-screen height; zero means the target is not laid out yet. The centre, converted into the
    /// scroll group's local space and negated, becomes the content offset that ScrollToPosition
    /// centres in view.
    /// </summary>
    private bool ScrollToTransform(Transform targetTransform, float duration = 0.4f, Action callbackAfterAnimation = null)
    {
        RectTransform target = (RectTransform) targetTransform;
        
        var corners = new Vector3[4];
        target.GetWorldCorners(corners);
        
        //Not shown transform?
        // ReSharper disable once CompareOfFloatsByEqualityOperator
        if ((corners[2] - corners[0]).y == 0) return false;

        Vector3 center = (corners[0] + corners[2]) / 2;
        Transform canvasTransform = (RectTransform) scrollGroup.transform;
        Vector3 localCenter = canvasTransform.InverseTransformPoint(center);
        
        ScrollToPosition(-localCenter.y, duration, callbackAfterAnimation);
        return true;
    }

    /// <summary>
    /// Centres targetY in the viewport, clamped to the content's scroll range. Example with an
    /// 800-high viewport and 3000-high content: a target of 500 gives 100, and a target of 2900
    /// gives 2500, which clamps to 2200. If the content is shorter than the viewport, max is
    /// negative and the min check wins, giving 0.
    /// </summary>
    private void ScrollToPosition(float targetY, float duration, Action callbackAfterAnimation = null, float delay = 0f)
    {
        float scrollHeight = ((RectTransform)scrollRect.transform).rect.height;
        float startY = targetY - scrollHeight / 2f;
        float min = 0f;
        float max = scrollRect.content.rect.height - scrollHeight;
        
        if (startY > max)
            startY = max;

        if (startY < min)
            startY = min;

        // ReSharper disable once CompareOfFloatsByEqualityOperator
        if (duration == 0)
        {
            // An instant jump needs no lock and no FPS boost.
            scrollRect.content.SetAnchoredPosY(startY);
            return;
        }

        // The menu stays locked until the tween completes, which blocks ScrollToCurrency and other
        // guarded actions during the animation.
        Lock();
        FpsManager.Instance.PushHighFps(HIGH_FPS_REASON);
        
        Sequence sequence = DOTween.Sequence();
        
        if (delay > 0f)
            sequence.AppendInterval(delay);
        
        sequence.Append(scrollRect.content.DOAnchorPosY(startY, duration).SetEase(Ease.InOutQuart));
        sequence.OnComplete(() =>
        {
            Unlock();
            if(callbackAfterAnimation != null) callbackAfterAnimation();
        });

        // OnKill also fires after normal completion, so the FPS request is popped both when the
        // tween finishes and when it is killed early.
        sequence.OnKill(() => FpsManager.Instance.PopFps(HIGH_FPS_REASON));
    }

    /// <summary>
    /// Highlights the pack that covers the shortfall, not the full price; for example, needing 500
    /// while holding 120 looks for a pack of at least 380.
    /// </summary>
    private void HighlightCurrencyPack(QuestReward attemptedSpendAmount)
    {
        int curCurrencyAmount = MoneyManager.Instance.CurrencyAmount(attemptedSpendAmount.CurrencyType);
        int spendAmount = attemptedSpendAmount.CurrencyAmount - curCurrencyAmount;
        int index = FindCurrencyPackIndex(attemptedSpendAmount.CurrencyType, spendAmount);

        if (index < 0)
            return;

        GetSectionInfoForCurrency(attemptedSpendAmount.CurrencyType).Cards[index].DoJumpAnimation(true);
    }

    private ProductId.ProductCategory GetProductCategory(InGameCurrencies currencyType)
    {
        switch (currencyType)
        {
            case InGameCurrencies.Coins:
                return ProductId.ProductCategory.CoinPack;

            case InGameCurrencies.Prem:
                return ProductId.ProductCategory.PremPack;

            case InGameCurrencies.Tickets:
                return ProductId.ProductCategory.Tickets;

            default:
                throw new Exception();
        }
    }

    /// <summary>
    /// Returns the first pack whose amount meets the need; the loop stops before the last index, so
    /// the last pack is returned when none is enough. With amounts 100, 500 and 1200, a need of 380
    /// gives index 1 and a need of 5000 gives index 2.
    /// </summary>
    private int FindCurrencyPackIndex(InGameCurrencies currencyType, int needAmount)
    {
        ProductId.ProductCategory category = GetProductCategory(currencyType);

        List<Product> packs = ProductsManager.Instance.GetProducts(category);

        int i = 0;
        int max = packs.Count - 1;
        for (; i < max; i++)
        {
            if (packs[i].Reward.CurrencyAmount >= needAmount) break;
        }

        return i;
    }

    public void ShowSellMenu()
    {
        TraderContent.OpenSellMenu();
    }

    private SectionInfo GetSectionInfoForCurrency(InGameCurrencies currency)
    {
        return GetSectionInfoForOpenState(GetOpenStateFromCurrency(currency));
    }

    /// <summary>
    /// Only the three currency states have sections here; any other state throws with the state's
    /// name.
    /// </summary>
    private SectionInfo GetSectionInfoForOpenState(OpenState state)
    {
        ShopMenuSection.SectionType sectionType;
        switch (state)
        {
            case OpenState.Coins:
                sectionType = ShopMenuSection.SectionType.Gold;
                break;

            case OpenState.Prem:
                sectionType = ShopMenuSection.SectionType.Prem;
                break;

            case OpenState.Tickets:
                sectionType = ShopMenuSection.SectionType.Tickets;
                break;

            default:
                throw new Exception(state.ToString());
        }
        return sectionInfos[sectionType];
    }

    /// <summary>
    /// Recomputes discounts only for the first section whose category matches and which has cards,
    /// then stops searching.
    /// </summary>
    private void OnProductPriceReceived(Product product)
    {
        ProductId.ProductCategory category = product.Category;

        foreach (KeyValuePair<ShopMenuSection.SectionType, SectionInfo> pair in sectionInfos)
        {
            if (pair.Value.Category == category && pair.Value.Cards != null)
            {
                ShopMenuSection.SectionType sectionType = pair.Key;
                DisplayDiscountsForSection(sectionType);
                break;
            }
        }
    }

    /// <summary>
    /// Recomputes discounts for the three currency sections; these must exist, or the dictionary
    /// lookup throws.
    /// </summary>
    private void DisplayDiscounts()
    {
        DisplayDiscountsForSection(ShopMenuSection.SectionType.Tickets);
        DisplayDiscountsForSection(ShopMenuSection.SectionType.Gold);
        DisplayDiscountsForSection(ShopMenuSection.SectionType.Prem);
    }

    /// <summary>
    /// Shows the spacer and the deals section only while the seller is unlocked.
    /// </summary>
    private void OnSellerLockingChanged()
    {
        bool sellerDealsNotActive = !SellerManager.Instance.IsSellerUnlocked;
        
        foreach (RectTransform transformElement in sellerDealsElements)
            transformElement.gameObject.SetActive(!sellerDealsNotActive);
    }

    /// <summary>
    /// The tickets group is visible only while a weekly event is active.
    /// </summary>
    private void UpdateTicketsSectionVisibility()
    {
        bool ticketSectionActive = WeeklyEventManager.Instance.ActiveEvent != null;

        foreach (RectTransform transformElement in ticketsElements)
            transformElement.gameObject.SetActive(ticketSectionActive);
    }

    /// <summary>
    /// Compares the current offer state with the previous one. A purchase of an offer that is
    /// replaced by another runs CoSwitchOffer. A purchase of the last offer runs CoHideOffer. In
    /// those two cases the coroutine owns visibility, so activated skips the direct SetActive
    /// below. Any other active offer is shown immediately and its content reinitialised through
    /// replaced.
    /// </summary>
    private void UpdateOfferContentState(bool wasBought)
    {
        bool offerIsActive = DiscountsManager.Instance.Services[Discount.ServiceTypes.ShopBundle].Current != null;
        bool activated;
        bool replaced = false;

        // Re-enables the new badge on each non-purchase refresh, letting its reset-on-enable mode
        // apply again.
        if (!wasBought)
            GetSection(ShopMenuSection.SectionType.Offer).GetComponent<NewIndicator>().enabled = true;
        
        if (offerIsActive)
        {
            if (wasBought && lastOfferActiveState)
            {
                activated = true;
                this.RunCoroutineOnGameObject(CoSwitchOffer());
            }
            else
            {
                activated = false;
                replaced = true;
            }

            lastActiveOffer = Shop.Instance.ActiveShopBundleProduct;
        }
        else if (lastOfferActiveState)
        {
            if (wasBought)
            {
                activated = true; 
                this.RunCoroutineOnGameObject(CoHideOffer());
            }
            else
            {
                activated = false;
            }
        }
        else
        {
            activated = false;
        }
        
        if (!activated)
        {
            foreach (RectTransform transform in offerElements)
                transform.gameObject.SetActive(offerIsActive);
        }
        
        if (replaced)
            offerContent.InitActiveShopBundle(OfferContent.Parent.ShopMenu);
        
        // Recorded last, so the next call compares against the state seen in this one.
        lastOfferActiveState = offerIsActive;
    }

    /// <summary>
    /// Animates the offer section hiding through the spacer's LayoutElement, polling each frame
    /// until the completion callback sets done, then deactivates the whole offer group.
    /// </summary>
    private IEnumerator<float> CoHideOffer()
    {
        var offerSectionHandler = offerElements[0].GetComponent<LayoutElement>();
        var done = false;
        
        GetSection(ShopMenuSection.SectionType.Offer).AnimateHiding(offerSectionHandler, true, ()=> done = true);

        while (!done) yield return Timing.WaitForFrame;

        foreach (RectTransform transform in offerElements)
            transform.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Once the offered bundle's product is delivered, both the offer's new-indicator component and
    /// its badge image are turned off.
    /// </summary>
    private void OnProductProvided(Product product)
    {
        if (product == offerContent.Product)
        {
            ShopMenuSection offerSection = GetSection(ShopMenuSection.SectionType.Offer);
            offerSection.GetComponent<NewIndicator>().enabled = false;
            offerSection.ImageNewTransform.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides the section without deactivating it, swaps in the new active bundle, re-enables the
    /// new badge, and then animates the section back in.
    /// </summary>
    private IEnumerator<float> CoSwitchOffer()
    {
        var offerSectionHandler = offerElements[0].GetComponent<LayoutElement>();
        var done = false;
        ShopMenuSection section = GetSection(ShopMenuSection.SectionType.Offer);
        
        section.AnimateHiding(offerSectionHandler, false, ()=> done = true);

        while (!done) yield return Timing.WaitForFrame;

        offerContent.InitActiveShopBundle(OfferContent.Parent.ShopMenu);

        section.GetComponent<NewIndicator>().enabled = true;
        section.ImageNewTransform.gameObject.SetActive(true);
        
        section.AnimateShowing(() => { });
    }
}
