/*
 * A popup balloon listing items to pick, built from PutItemMenuOptions. Init shows an optional
 * header and places the content at the arrow. It then either shows a single no-items panel or
 * sizes the scroll viewport so the item rows fit between the arrow and the menu's far edge. After
 * that it shifts the balloon sideways to keep it inside the window. Item panels come from a pool
 * one frame later and are sorted into order, and disabling the object returns them to the pool.
 * Panel clicks are raised as ItemSelected, or as DisabledPanelPressed for disabled panels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PutItemMenu : CommonMenu
{
    /// <summary>
    /// Raised with this menu, the clicked panel's item and its icon image when an enabled panel is
    /// pressed.
    /// </summary>
    public event Action<PutItemMenu, PutItemPanel.CollectableItemsWrapper, Image> ItemSelected =
        delegate { };

    public event Action<PutItemPanel> DisabledPanelPressed = delegate { };

    public const float BalloonScreenPaddingX = 10f;
    public const float MenuBorderWidth = 2f;

    [SerializeField] HorizontalLayoutGroup mainContent;
    [SerializeField] PutItemPanelPool itemPanelsPool;
    [SerializeField] VerticalLayoutGroup itemPanelsParent;
    [SerializeField] ScrollRect scroller;
    [SerializeField] PutItemPanelNoItems prefabPutItemPanelNoItems;

    [SerializeField] SpriteHolder itemsHolder;
    [SerializeField] SpriteHolder barsHolder;
    [SerializeField] SpriteHolder paintsHolder;
    [SerializeField] SpriteHolder carParts;

    [SerializeField] private Transform header;
    [SerializeField] private TextV2 headerText;
    [SerializeField] Corners corners;

    private PutItemPanelNoItems panelWithoutItems;

    private readonly List<PutItemPanel> panels = new List<PutItemPanel>();

    public SpriteHolder ItemsHolder
    {
        get { return itemsHolder; }
    }

    public SpriteHolder CarPartsHolder
    {
        get { return carParts; }
    }

    public SpriteHolder PaintsHolder
    {
        get { return paintsHolder; }
    }

    public SpriteHolder BarsHolder
    {
        get { return barsHolder; }
    }

    protected override void Awake()
    {
        base.Awake();

        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        scroller.gameObject.AddComponent<ScrollRectWatchDog>();

        // Removes children placed under the panel parent in the scene, so only pooled panels and
        // the no-items panel appear there.
        for (var i = 0; i < itemPanelsParent.transform.childCount; i++)
        {
            Destroy(itemPanelsParent.transform.GetChild(i).gameObject);
        }
    }

    public override void Hide()
    {
        base.Hide();

        // Deactivating also runs OnDisable, which returns every panel to the pool.
        gameObject.SetActive(false);
        RaiseHideFinished();
    }

    public void Init(PutItemMenuOptions options)
    {
        header.gameObject.SetActive(options.HeaderText != null);

        if (options.HeaderText != null)
        {
            headerText.text = options.HeaderText;
        }

        corners.Init(options.Corner, mainContent, false, true);
        mainContent.transform.localPosition = options.ArrowPosition;
        // Scrolls back to the top on each Init.
        scroller.normalizedPosition = new Vector2(0f, 1f);

        var itemsCount = options.Items.Count();

        panels.Clear();

        var menuTransform = (RectTransform) transform;
        var menuCorners = new Vector3[4];
        // Unity's order is 0 bottom-left, 1 top-left, 2 top-right, 3 bottom-right.
        menuTransform.GetWorldCorners(menuCorners);

        var scrollerLayout = scroller.viewport.GetComponent<LayoutElement>();
        if (itemsCount == 0)
        {
            SetItemPanelWithoutItemsEnabled(true, options);

            // -1 tells the LayoutElement to leave the preferred height unset, so the no-items
            // panel sizes the viewport.
            scrollerLayout.preferredHeight = -1;

            CheckHorizontalMargin(menuTransform, menuCorners);
        }
        else
        {
            SetItemPanelWithoutItemsEnabled(false, null);

            // The height limit is measured vertically, so when there are items only Top or Bottom
            // corners are accepted; any other corner throws.
            if (options.Corner != Corners.CornerType.Top && options.Corner != Corners.CornerType.Bottom)
            {
                throw new ArgumentException("corner is " + options.Corner);
            }

            var arrowPosition = options.ArrowPosition.y;
            // Top measures to the menu's bottom edge and Bottom to its top edge, meaning the edge
            // the list grows toward, in menu-local space.
            var cornerPosition = menuTransform.InverseTransformPoint(menuCorners[
                (options.Corner == Corners.CornerType.Top) ? 0 : 1]).y;

            const int headerMenuOffset = 14; //dy of menu from header
            // Example: arrow at y 200 and edge at y -100 give 300 - 14 = 286, minus the header's
            // minimum height.
            var maxHeightOfArea = Mathf.Abs(arrowPosition - cornerPosition) - headerMenuOffset;
            if (headerText != null)
            {
                var hLayout = header.GetComponent<LayoutElement>();
                maxHeightOfArea -= hLayout.minHeight;
            }
            // Rows are 44 tall with 1 between them, so 5 items give 5*44+4 = 224. The viewport
            // takes the smaller of this and the available height and scrolls past it.
            var height = itemsCount * 44 + (itemsCount - 1);
            scrollerLayout.preferredHeight = height > maxHeightOfArea ? maxHeightOfArea : height;

            CheckHorizontalMargin(menuTransform, menuCorners);

            // The enumerables are copied to lists now; the panels are built on the next frame by
            // the coroutine.
            StartCoroutine(CoDelayedInitItems(
                options.Items.ToList(),
                options.Chances != null ? options.Chances.ToList() : null,
                options.IsSelected));
        }
    }

    private void CheckHorizontalMargin(RectTransform menuTransform, Vector3[] menuCorners)
    {
        // Treats the content as 142 wide, centered on its local x.
        const float menuSize = 142f; // width of panelContent

        var menuPositionLeft = mainContent.transform.localPosition.x - menuSize * 0.5f;
        var menuPositionRight = mainContent.transform.localPosition.x + menuSize * 0.5f;

        // The allowed range is the window's local left and right edges, each inset by 10.
        var windowLeftBorder = menuTransform.InverseTransformPoint(menuCorners[0]).x + BalloonScreenPaddingX;
        var windowRightBorder = menuTransform.InverseTransformPoint(menuCorners[3]).x - BalloonScreenPaddingX;

        var deltaToSet = 0f;
        // Example: content at x -300 and left border -340. The left edge is -371, so the content
        // shifts by +31.
        if (menuPositionLeft < windowLeftBorder)
        {
            deltaToSet = windowLeftBorder - menuPositionLeft;
        }
        else if (menuPositionRight > windowRightBorder)
        {
            deltaToSet = -(menuPositionRight - windowRightBorder);
        }

        //menu is outside of screen
        if (deltaToSet != 0)
        {
            var menuGroupNewPos = mainContent.transform.localPosition;
            menuGroupNewPos.x += deltaToSet;
            mainContent.transform.localPosition = menuGroupNewPos;
            // The arrow is offset by the opposite amount, so it still points at the original spot.
            corners.SetAnchoredOffset(new Vector2(-deltaToSet, 0));
        }
        else
        {
            corners.SetAnchoredOffset(Vector2.zero);
        }
    }

    private IEnumerator CoDelayedInitItems(List<PutItemPanel.CollectableItemsWrapper> items,
        List<int> chances, Func<PutItemPanel.CollectableItemsWrapper, bool> isItemSelected)
    {
        yield return null;

        for (var i = 0; i < items.Count; i++)
        {
            // When chances are given they must have at least as many entries as items; -1 is
            // passed when none were set.
            var chance = chances == null ? -1 : chances[i];
            var isSelected = isItemSelected == null ? false : isItemSelected(items[i]);
            CreateItemPanel(items[i], true, isSelected, chance);
        }

        // Uses PutItemPanel's own comparison. Sibling indices then follow the sorted list, so
        // panels take indices from 0.
        panels.Sort();
        UpdatePanelsOrder();
    }

    private void OnDisable()
    {
        if (itemPanelsPool == null)
        {
            return;
        }

        // Unsubscribes before returning each panel, so pooled panels no longer call back into this
        // menu.
        for (var i = panels.Count - 1; i >= 0; i--)
        {
            panels[i].PanelClicked -= OnPanelPressed;
            if (panels[i] != null)
            {
                itemPanelsPool.ReturnObject(panels[i]);
            }
        }
        panels.Clear();
    }

    private void CreateItemPanel(PutItemPanel.CollectableItemsWrapper wrapper,
        bool isEnabled, bool selected, int chance = -1)
    {
        var panel = itemPanelsPool.Get();
        var panelTransform = (RectTransform) panel.transform;
        panelTransform.SetParent(itemPanelsParent.transform, false);
        panel.Init(wrapper, selected, chance);
        panel.IsDisabled = !isEnabled;
        panel.PanelClicked += OnPanelPressed;
        panels.Add(panel);
    }

    private void SetItemPanelWithoutItemsEnabled(bool isEnabled, PutItemMenuOptions options)
    {
        // Created once, the first time it is needed, and reused; when there are items it is hidden
        // instead of destroyed.
        if (panelWithoutItems == null)
        {
            panelWithoutItems = Instantiate(prefabPutItemPanelNoItems);
            panelWithoutItems.transform.SetParent(itemPanelsParent.transform, false);
        }

        panelWithoutItems.gameObject.SetActive(isEnabled);

        if (isEnabled)
        {
            // Placed first so it comes before any remaining children.
            panelWithoutItems.transform.SetAsFirstSibling();
            panelWithoutItems.Init(this, options);
        }
    }

    private void UpdatePanelsOrder()
    {
        var order = 0;
        foreach (var panel in panels)
        {
            panel.transform.SetSiblingIndex(order++);
        }
    }

    protected virtual void OnPanelPressed(PutItemPanel panel)
    {
        if (panel.IsDisabled)
        {
            DisabledPanelPressed(panel);
        }
        else
        {
            ItemSelected(this, panel.ItemObject, panel.ItemIcon);
        }
    }
}
