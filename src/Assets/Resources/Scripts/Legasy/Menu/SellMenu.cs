/*
 * Shows a list of the player's inventory items and car parts that can be sold to the seller, one
 * pooled panel per entry. Init positions the pointer corner, sizes the scroll view from the entry
 * count, and creates the panels one frame later. Each sell click pays the item's price in coins,
 * decrements or removes its panel, and resizes the view with an animation. Sales are counted in a
 * small cache and logged once when the menu hides. The "money left" display follows the seller's
 * trades while the menu is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SellMenu : CommonMenu
{
    /// <summary>
    /// Accumulates the item count and total coin value of sales made while the menu is open. Hide
    /// sends both values as one analytics event and then clears them.
    /// </summary>
    private class AnalyticsCache
    {
        public int ItemsCount { get; private set; }
        public int TotalCost { get; private set; }

        public void AddItem(int cost)
        {
            ItemsCount++;
            TotalCost += cost;
        }

        public void Clear()
        {
            ItemsCount = 0;
            TotalCost = 0;
        }
    }

    [SerializeField]
    RawImage fadeImage;
    [SerializeField]
    VerticalLayoutGroup mainContent;

    [SerializeField]
    PutItemPanelPool itemPanelsPool;
    [SerializeField]
    VerticalLayoutGroup itemPanelsParent;
    [SerializeField]
    ScrollRect scroller;
    [SerializeField]
    PutItemPanelNoItems prefabPutItemPanelNoItems;
    [SerializeField]
    SpriteHolder partsHolder;
    [SerializeField]
    SpriteHolder itemsHolder;

    [SerializeField]
    PrefabInstance moneyLeftInstance;
    [SerializeField]
    TextV2 moneyLeftDescr;

    [SerializeField]
    Image imageCorner;

    public override RawImage FadeImage => fadeImage;
    PutItemPanelNoItems panelWithoutItems;
    /// <summary>
    /// Panels currently shown, in display order after sorting. Sibling indices under
    /// itemPanelsParent are set from this order.
    /// </summary>
    readonly List<PutItemPanel> panels = new List<PutItemPanel>();
    Tweener posTweenY;
    RewardPanel moneyLeft;
    /// <summary>
    /// Target Y of the pointer corner in this menu's local space, set by Init and used by every
    /// UpdateScrollView call.
    /// </summary>
    float localYToPointCornerAt;
    Tweener tweenerPreferredHeight;
    Tweener tweenerMenuTop;
    AnalyticsCache analyticsCacheSoldItems = new AnalyticsCache();

    protected override void Awake()
    {
        base.Awake();
        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        scroller.gameObject.AddComponent<ScrollRectWatchDog>();
        // Destroys every child the parent starts with, so that only pooled panels and the no-items
        // panel are placed there later.
        for (int i = 0; i < itemPanelsParent.transform.childCount; i++)
        {
            Destroy(itemPanelsParent.transform.GetChild(i).gameObject);
        }
        moneyLeftDescr.text = LocalizationManager.Instance.Get("gui.menu.seller.moneyLeftDescr");
    }

    public override void Show()
    {
        base.Show();
        MenuManager.Instance.ShowBar(MenuManager.Bar.CoinsBar);
    }

    public override void Hide()
    {
        // Logs the sales of this session once, and only if at least one item was sold, then clears
        // the cache for the next opening.
        if (analyticsCacheSoldItems.ItemsCount > 0)
        {
            Analytics.Instance.LogSoldToSeller(analyticsCacheSoldItems.ItemsCount, analyticsCacheSoldItems.TotalCost);
            analyticsCacheSoldItems.Clear();
        }
        base.Hide();
        gameObject.SetActive(false);
        RaiseHideFinished();
    }

    public void Init(IEnumerable<InventoryItem> items, IDictionary<CarPartId, int> parts, Vector3 worldPosToPointCornerAt)
    {
        // Resets the scroll to the top; y = 1 is the top in normalized scroll coordinates.
        scroller.normalizedPosition = new Vector2(0, 1);
        var rectSelf = (RectTransform)transform;
        localYToPointCornerAt = rectSelf.InverseTransformPoint(worldPosToPointCornerAt).y;

        // The count is taken now, before the panels exist, because the panels are created one
        // frame later in the coroutine.
        int panelsCount = items.Count() + parts.Count;

        panels.Clear();
        if (panelsCount == 0)
        {
            SetItemPanelWithoutItemsEnabled(true);
        }
        else
        {
            SetItemPanelWithoutItemsEnabled(false);
            StartCoroutine(CoDelayedInitItemsAndParts(items, parts));
        }

        // Sizes the view at once from the count, without animation; the removed-index argument is
        // ignored when not animating.
        UpdateScrollView(panelsCount, false, 0);
    }

    /// <summary>
    /// Fits the list between the HUD top limit and the bottom limit. If the stacked panels are
    /// taller than the available height, scrolling is turned on and the height is capped; otherwise
    /// the viewport wraps the content. Example with a HUD height of 640: topLimit 298, bottom limit
    /// -316, safe area 614, cap 586. With 3 panels and spacing 4 the content is 140 high, which
    /// fits, so panelY is 27 + 140 + 1 = 168. With the corner at 100, the top comes to 100 + 84 =
    /// 184, which is below 298, so it is kept.
    /// </summary>
    void UpdateScrollView(int panelsCount, bool animate, int removedPanelSiblingIndex)
    {
        const float ItemHeight = 44;
        const float SideButtonsHeight = 56;
        const float TopBorders = 1;
        const float Safety = 26;

        float screenHeight = ScreenUtils.GetHUDHeight();
        float topLimit = screenHeight * 0.5f - 22;
        float bottomClickableLimit = -screenHeight * 0.5f + SideButtonsHeight / 14;
        float safeAreaHeight = topLimit - bottomClickableLimit;

        float scrollViewLimitHeight = safeAreaHeight - TopBorders - Safety - TopBorders;

        var spacing = scroller.content.GetComponent<VerticalLayoutGroup>().spacing;
        // With zero panels the result is -spacing, which is below the cap, so the non-scrolling
        // branch is taken.
        float elementsHeight = panelsCount * ItemHeight + (panelsCount - 1) * spacing;

        float topBordersHeight = TopBorders * 27;
        float elementsHeightWithOffset = topBordersHeight + elementsHeight + TopBorders;

        float maxPosY = topLimit - SideButtonsHeight * 0.25f;

        float currentCornerY = localYToPointCornerAt;
        // Clamps the pointer corner to 14 units below topLimit, so that it stays within the panel
        // top.
        if (localYToPointCornerAt > maxPosY)
        {
            currentCornerY = maxPosY;
        }

        var horizontalGroup = scroller.viewport.GetComponent<HorizontalLayoutGroup>();
        var layoutElement = scroller.viewport.GetComponent<LayoutElement>();
        float panelHeight;
        float panelY;
        if (elementsHeight > scrollViewLimitHeight)
        {
            scroller.enabled = true;
            horizontalGroup.enabled = false;
            panelHeight = scrollViewLimitHeight;
            panelY = safeAreaHeight;
        }
        else
        {
            scroller.enabled = false;
            horizontalGroup.enabled = true;
            panelHeight = elementsHeight;
            panelY = elementsHeightWithOffset;
        }

        layoutElement.preferredWidth = 204;
        imageCorner.rectTransform.SetAnchoredPosY(currentCornerY);

        // The panel is centred on the corner, so its top is the corner Y plus half of panelY,
        // clamped so that it never goes above topLimit.
        float panelY2 = currentCornerY + panelY / 2;
        float panelY3;
        if (panelY2 > topLimit)
        {
            panelY3 = topLimit;
        }
        else
        {
            panelY3 = panelY2;
        }

        var mainContentRect = (RectTransform)mainContent.transform;

        // Tweens only when the height actually changes. A running height tween is killed first, so
        // two tweens never fight over preferredHeight.
        if (animate && panelHeight != layoutElement.preferredHeight)
        {
            TweenUtils.KillAndNull(ref tweenerPreferredHeight);
            tweenerPreferredHeight = layoutElement
                .DOPreferredSize(new Vector2(layoutElement.preferredWidth, panelHeight), 0.3f)
                .OnKill(() => tweenerPreferredHeight = null);
        }
        else
        {
            layoutElement.preferredHeight = panelHeight;
        }

        if (animate)
        {
            // A temporary 44-unit spacer is placed where the sold panel was and shrunk to zero
            // over 0.3 s, so the panels below slide up instead of jumping. The spacer is destroyed
            // when its sequence is killed, which DOTween also does on completion by default.
            var fakePanelObject = new GameObject("fakePanel", typeof(RectTransform), typeof(LayoutElement));
            fakePanelObject.transform.SetParent(itemPanelsParent.transform, false);
            fakePanelObject.transform.SetSiblingIndex(removedPanelSiblingIndex);
            var fakePanelLayout = fakePanelObject.GetComponent<LayoutElement>();
            fakePanelLayout.preferredHeight = ItemHeight;
            var seq = DOTween.Sequence();
            seq.Append(
                fakePanelLayout.DOPreferredSize(new Vector2(0, 0), 0.3f)
            ).OnKill(() =>
            {
                if (fakePanelObject != null)
                {
                    Destroy(fakePanelObject);
                }
            });
        }

        if (animate)
        {
            if (panelY3 != mainContentRect.anchoredPosition.y)
            {
                TweenUtils.KillAndNull(ref tweenerMenuTop);
                tweenerMenuTop = mainContentRect
                    .DOAnchorPosY(panelY3, 0.3f)
                    .OnKill(() => tweenerMenuTop = null);
            }

        }
        else
        {
            mainContentRect.SetAnchoredPosY(panelY3);
        }
    }

    /// <summary>
    /// Waits one frame, then builds a panel for each item and each part. The list is then sorted
    /// using the panels' own comparison, and their sibling order is applied to match.
    /// </summary>
    IEnumerator CoDelayedInitItemsAndParts(IEnumerable<InventoryItem> items, IDictionary<CarPartId, int> parts)
    {
        yield return null;
        foreach (var invItem in items)
        {
            var wrapper = new PutItemPanel.CollectableItemsWrapper(invItem.Item, invItem.Count, itemsHolder);
            CreateItemPanel(wrapper);
        }
        foreach (var part in parts)
        {
            var wrapper = new PutItemPanel.CollectableItemsWrapper(part.Key, part.Value, partsHolder);
            CreateItemPanel(wrapper);
        }
        panels.Sort();
        UpdatePanelsOrder();
    }

    void OnEnable()
    {
        UpdateMoneyLeft();
        // Subscribes on enable and unsubscribes on disable, so that the display only tracks trades
        // while the menu is visible; the refresh before subscribing shows the current value at
        // once.
        SellerManager.Instance.TradesChanged += UpdateMoneyLeft;
    }

    void OnDisable()
    {
        SellerManager.Instance.TradesChanged -= UpdateMoneyLeft;
        if (itemPanelsPool == null)
        {
            return;
        }
        // Walks backwards and passes updateList = false, so the list is not modified while it is
        // being iterated; it is cleared in one step afterwards.
        for (int i = panels.Count - 1; i >= 0; i--)
        {
            RemovePanel(panels[i], false);
        }
        panels.Clear();
    }


    private void RemovePanel(PutItemPanel panel, bool updateList)
    {
        panel.SellButtonClicked -= OnSellButtonClicked;
        if (panel != null)
            itemPanelsPool.ReturnObject(panel);
        // When updateList is true, the panel must be in the list; removing a panel that is not
        // listed throws.
        if (updateList &&
            !panels.Remove(panel))
            throw new System.InvalidOperationException();
    }

    public override void ShowFade()
    {
        fadeImage.gameObject.SetActive(true);
    }

    public override void HideFade()
    {
        fadeImage.gameObject.SetActive(false);
    }

    private void CreateItemPanel(PutItemPanel.CollectableItemsWrapper wrapper)
    {
        var panel = itemPanelsPool.Get();
        var rect = (RectTransform)panel.transform;
        rect.SetParent(itemPanelsParent.transform, false);
        panel.InitAsSellItemPanel(wrapper);
        panel.SellButtonClicked += OnSellButtonClicked;
        panels.Add(panel);
    }

    private void SetItemPanelWithoutItemsEnabled(bool isEnabled)
    {
        if (panelWithoutItems == null)
        {
            // Created on first use and kept; later calls only toggle it and move it to the top of
            // the list.
            panelWithoutItems = Object.Instantiate(prefabPutItemPanelNoItems);
            panelWithoutItems.transform.SetParent(itemPanelsParent.transform, false);
        }
        panelWithoutItems.gameObject.SetActive(isEnabled);
        if (isEnabled)
        {
            panelWithoutItems.transform.SetAsFirstSibling();
            // Accepts every item, so the no-items panel is initialised without a battle-only
            // filter and with the seller button denied.
            bool FilterFromBattleOnly(CollectableItem i)
            {
                return true;
            }
            var opts = new PutItemMenuOptions
            {
                IsItemFromBattleNeeded = FilterFromBattleOnly,
                DenySellerButton = true,
            };
            panelWithoutItems.Init(this, opts);
        }
    }

    void UpdatePanelsOrder()
    {
        int index = 0;
        foreach (var panel in panels)
        {
            panel.transform.SetSiblingIndex(index++);
        }
    }

    void OnSellButtonClicked(PutItemPanel panel)
    {
        int cost = 0;
        cost = panel.ItemObject.Price;

        // Refuses the sale with a localized warning when the seller's buy limit would be exceeded
        // for this price; nothing is removed or paid.
        if (SellerManager.Instance.IsBuyLimitReachedForPrice(cost))
        {
            string warning = LocalizationManager.Instance.Get("menu.trader.tradeLimitReachedSell");
            WarningMessageManager.Instance.ShowMessage(warning);
            return;
        }

        panel.ItemObject.RemoveFromStorage();
        MoneyManager.Instance.AddCurrencyToStash(InGameCurrencies.Coins, cost);
        MenuManager.Instance.FlyingMoney.AnimateCoins(panel.SellButton.transform.GetChild(0).GetComponentInChildren<Image>(), cost);
        SellerManager.Instance.AddSellerPurchase(panel.ItemObject.NameKey, cost);
        analyticsCacheSoldItems.AddItem(cost);

        // A stack loses one unit and keeps its panel. The last unit removes the panel and shrinks
        // the view with the spacer animation at the panel's old position.
        if (panel.ItemObject.Count > 1)
        {
            panel.ItemObject.Count--;
        }
        else
        {
            // The index is read before RemovePanel returns the panel to the pool, because the
            // animated spacer needs the old position.
            int removedPanelSiblingIndex = panel.transform.GetSiblingIndex();
            RemovePanel(panel, true);
            if (panels.Count == 0)
            {
                SetItemPanelWithoutItemsEnabled(true);
            }
            UpdateScrollView(panels.Count, true, removedPanelSiblingIndex);
        }

        // Re-initialises every remaining panel from its own item after each sale.
        foreach (var pan in panels)
        {
            pan.InitAsSellItemPanel(pan.ItemObject);
        }
        // Closes the whole menu as soon as the seller reports that nothing more can be sold.
        if (!SellerManager.Instance.PlayerCanSellSomething)
        {
            RaiseMenuClosed();
        }
    }

    private void UpdateMoneyLeft()
    {
        if (moneyLeft == null)
        {
            moneyLeft = moneyLeftInstance.GetInstance<RewardPanel>();
        }
        // Shows the seller's remaining coins through a reward panel, built as a reward that
        // contains only a Coins amount.
        var reward = new QuestReward();
        reward.Currencies[InGameCurrencies.Coins] = SellerManager.Instance.MoneyLeft;
        moneyLeft.Set(reward, false, false);
    }
}
