/*
 * Runs one essence's upgrade page on top of the menu that owns it. The menu calls Init first, then
 * Activate and Deactivate as pages switch; Activate turns on swiping, lets the derived page redraw
 * through Refresh, then checks the tutorial balloon. Slots are built once by CreateSlots and
 * filled by InitSlots from the menu's ReservedItems. Clicking an empty slot opens the put-item
 * menu, and a chosen item is reserved for that slot; clicking a filled slot drops its reservation.
 * Both paths end in Refresh. AnimateUpgrade locks the menu until every item and param animation
 * has reported back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// An upgrade page of one essence: its caption, level and params, the slots for the items an upgrade takes, the
// upgrade cost and button, and the upgrade animation. The derived page says what the essence is and how it upgrades.
public abstract class UpgradeableContent<T> : MonoBehaviour where T : IFormattable, IConvertible, IComparable
{
    [Header("Upgradeable Content")]
    [SerializeField] private TextV2 caption;
    [SerializeField] private TextV2 textNextLevel;
    [SerializeField] private TextV2 levelText;
    [SerializeField] private List<UnitParamPanel> paramPanels;
    [SerializeField] private List<GameObject> statsLines;
    [SerializeField] private SectionSelector bottomPartsSelector;
    [SerializeField] private CollectableItemSlot slotPrefab;
    [SerializeField] private Transform slotsHolder;
    [SerializeField] private Transform itemsTarget;
    [SerializeField] private CostNameplate upgradeCost;
    [SerializeField] private GreenButton buttonUpgrade;
    [SerializeField] private MaterialGroupReplacer buttonUpgradeMaterial;
    [SerializeField] private Button buttonInfo;
    [SerializeField] private SwitchMenuScroll swipeHandler;

    /// <summary>
    /// Grows only in CreateSlots; InitSlots hides the extra slots rather than removing them.
    /// InitSlots gives each slot its list index, and OnPutItemMenuClosed looks a slot up by that
    /// same index.
    /// </summary>
    private readonly List<CollectableItemSlot> slots = new List<CollectableItemSlot>();
    /// <summary>
    /// Holds the open info balloon, or null. Its Closed handler sets it back to null, so the next
    /// info click opens a new balloon instead of closing one that is already gone.
    /// </summary>
    private BalloonMessage infoBalloon;
    /// <summary>
    /// OnKill sets this back to null, so it is null whenever no blink is running.
    /// </summary>
    private Sequence blinkSequence;
    /// <summary>
    /// The put-item menu's callbacks carry no slot index. Selecting an item, pressing a disabled
    /// panel and closing the menu all read the slot from here, as set by the last empty-slot click.
    /// </summary>
    private int lastClickedSlotIndex;

    /// <summary>
    /// Set only by Init. It is the key under which ReservedItems keeps this page's slot items.
    /// </summary>
    public T EssenceId { get; private set; }

    protected UpgradeableMenu<T> Menu { get; private set; }

    protected TextV2 Caption
    {
        get { return caption; }
    }

    protected TextV2 TextNextLevel
    {
        get { return textNextLevel; }
    }

    protected List<UnitParamPanel> ParamPanels
    {
        get { return paramPanels; }
    }

    protected SectionSelector BottomPartsSelector
    {
        get { return bottomPartsSelector; }
    }

    protected Transform ItemsTarget
    {
        get { return itemsTarget; }
    }

    protected ISwipeHandler SwipeHandler
    {
        get { return swipeHandler; }
    }

    protected Image EssenceImage { get; set; }

    protected bool IsContentActive { get; private set; }

    /// <summary>
    /// Derived pages that override this must call the base method, or the upgrade and info buttons
    /// get no listeners.
    /// </summary>
    protected virtual void Awake()
    {
        buttonUpgrade.onClick.AddListener(OnUpgradeButtonClicked);
        buttonInfo.onClick.AddListener(OnButtonInfoClicked);
    }

    protected virtual void OnDestroy()
    {
        TweenUtils.KillAndNull(ref blinkSequence, false);
        CloseEveryInfoBalloons();
    }

    /// <summary>
    /// Must run before Activate, because Refresh, InitSlots and the slot handlers all read Menu and
    /// EssenceId.
    /// </summary>
    public void Init(UpgradeableMenu<T> menu, T essenceId)
    {
        Menu = menu;
        EssenceId = essenceId;
    }

    public abstract void Refresh();

    /// <summary>
    /// The order matters. Refresh fills the slots before OnActivated runs the tutorial check, which
    /// looks for the first empty visible slot.
    /// </summary>
    public void Activate()
    {
        IsContentActive = true;
        swipeHandler.IsEnabled = true;
        Refresh();
        OnActivated();
    }

    /// <summary>
    /// Leaves swipeHandler enabled; only the content flag and the balloons are affected.
    /// </summary>
    public void Deactivate()
    {
        IsContentActive = false;
        OnDeactivated();
    }

    protected virtual void OnActivated()
    {
        CheckUpgradeTutorialBalloon();
    }

    protected virtual void OnDeactivated()
    {
        CloseEveryInfoBalloons();
    }

    protected abstract void OnUpgradeButtonClicked();

    protected abstract bool CanShowUpgradeTutorialBalloon();

    protected abstract bool CanInsertItemInSlot(int slotIndex, CollectableItem item);

    protected abstract void OnDisabledPutItemPanelPressed(int slotIndex, PutItemPanel panel);

    protected abstract string GetButtonInfoDescription();

    /// <summary>
    /// Releases the Lock taken in AnimateUpgrade. An override that skips the base call leaves the
    /// menu locked.
    /// </summary>
    protected virtual void OnUpgradeAnimationCompleted()
    {
        Menu.Unlock();
    }

    protected virtual void CloseEveryInfoBalloons()
    {
        if (infoBalloon != null)
        {
            infoBalloon.Close();
            infoBalloon = null;
        }

        foreach (var slot in slots)
        {
            slot.HideUpgradeTutorialBalloon();
        }
    }

    /// <summary>
    /// Appends to the list, so a second call adds more slots. Each new slot gets its click handlers
    /// exactly once, here.
    /// </summary>
    protected void CreateSlots(int count)
    {
        for (int i = 0; i < count; i++)
        {
            var slot = Instantiate(slotPrefab, slotsHolder, false);
            slot.ClickedEmpty += OnSlotEmptyClicked;
            slot.ClickedItem += OnSlotWithItemClicked;
            slots.Add(slot);
        }
    }

    /// <summary>
    /// Shows the first count slots and hides the rest. For example, with 5 slots and count 3, slots
    /// 0–2 are filled from ReservedItems and slots 3–4 are hidden. A count above slots.Count just
    /// shows every slot.
    /// </summary>
    protected void InitSlots(int count)
    {
        for (int i = 0; i < slots.Count; i++)
        {
            var slot = slots[i];
            slot.gameObject.SetActive(i < count);
            if (i >= count)
            {
                continue;
            }

            var slotIndex = i;
            var item = Menu.ReservedItems.GetItem(EssenceId, slotIndex);
            // True only for an empty slot that at least one available inventory item fits. A
            // filled slot never shows the insertable state.
            var canInsert = item == null && ItemStorage.Instance.AvailableInventory.Any(it => CanInsertItemInSlot(slotIndex, it.Item));
            slot.InitCollectableItemSlot(Game.Instance.RewardResources.ItemIcons, EssenceId, slotIndex, slot.transform);
            slot.Unlock();
            slot.SetItem(item, canInsert);
        }
    }

    /// <summary>
    /// On false it also shows the "needs items" warning, so callers only have to stop.
    /// </summary>
    protected bool AreItemsInserted()
    {
        if (Menu.ReservedItems.CanLevelUp(EssenceId))
        {
            return true;
        }

        WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get("gui.menu.upgrade.needItems"));
        return false;
    }

    /// <summary>
    /// Builds a price that sets only the coins entry to cost, and returns the shop utility's answer
    /// for spending it.
    /// </summary>
    protected bool IsEnoughMoney(int cost)
    {
        var price = new QuestReward();
        price.Currencies[InGameCurrencies.Coins] = cost;
        return Billing.ShopUtils.TrySpendCurrency(price, true, false);
    }

    protected void HideExcessParamPanels(int usedCount)
    {
        for (int i = 0; i < paramPanels.Count; i++)
        {
            paramPanels[i].gameObject.SetActive(i < usedCount);
        }
    }

    protected void UpdateStatsLines(int usedCount)
    {
        for (int i = 0; i < statsLines.Count; i++)
        {
            statsLines[i].SetActive(i < usedCount - 1);
        }
    }

    protected void UpdateLevelText(int level)
    {
        // Level 0 hides the label; the text is still formatted.
        levelText.gameObject.SetActive(level > 0);
        levelText.text = string.Format(LocalizationManager.Instance.Get("gui.menu.levelNumber"), level);
    }

    /// <summary>
    /// The grayscale material marks the button as unavailable. Glow shows only without grayscale
    /// and when the coins cover the cost. For example, cost 100 with 150 coins and no grayscale
    /// gives glow; with 80 coins, none.
    /// </summary>
    protected void SetUpgradeCost(int cost, bool isGrayScaleActive)
    {
        upgradeCost.SetCost(InGameCurrencies.Coins, cost);
        buttonUpgradeMaterial.enabled = isGrayScaleActive;
        buttonUpgrade.RequireGlow = !isGrayScaleActive && MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins) >= cost;
    }

    /// <summary>
    /// A button that is not a GreenButton gets only the cost label, with no glow.
    /// </summary>
    protected void SetCostForButtonWithGlow(InGameCurrencies currency, CostNameplate costNameplate, Button button, int cost)
    {
        costNameplate.SetCost(currency, cost);
        var greenButton = button as GreenButton;
        if (greenButton != null)
        {
            greenButton.RequireGlow = MoneyManager.Instance.CurrencyAmount(currency) >= cost;
        }
    }

    /// <summary>
    /// At most one balloon shows: on the first visible slot without an item, and only when the
    /// derived page allows it. Every other slot's balloon is hidden, including all of them when no
    /// slot is empty.
    /// </summary>
    protected void CheckUpgradeTutorialBalloon()
    {
        var needShow = CanShowUpgradeTutorialBalloon();
        var firstEmpty = slots.FirstOrDefault(s => s.gameObject.activeSelf && s.Item == null);
        foreach (var slot in slots)
        {
            if (needShow && slot == firstEmpty)
            {
                slot.ShowUpgradeTutorialBalloon();
            }
            else
            {
                slot.HideUpgradeTutorialBalloon();
            }
        }
    }

    /// <summary>
    /// Kills any running blink and resets the colour to opaque white, so each blink starts from
    /// full alpha. It then runs two loops of a fade to 0.3 and back, each step 0.1 s, 0.4 s in all.
    /// EssenceImage must already be set by the derived page.
    /// </summary>
    protected void BlinkUnitIcon()
    {
        TweenUtils.KillAndNull(ref blinkSequence, false);
        EssenceImage.color = Color.white;
        blinkSequence = DOTween.Sequence()
            .Append(EssenceImage.DOFade(0.3f, 0.1f))
            .Append(EssenceImage.DOFade(1f, 0.1f))
            .SetLoops(2)
            .OnKill(() => blinkSequence = null);
    }

    /// <summary>
    /// Counts pending animations. The counter starts at 1, and the final completeOne call below
    /// releases that extra count, so completion cannot fire while animations are still being
    /// started. For example, 2 filled slots and 3 visible panels give pending 6, and completion
    /// runs on the sixth call. With nothing to animate, it completes at once.
    /// </summary>
    protected void AnimateUpgrade(bool forUnitCollection, bool isBusUpgradable, Dictionary<UnitUpgradeManager.UpgradeType, TextV2> paramToTextMap)
    {
        Menu.Lock();
        CloseEveryInfoBalloons();
        SoundManager.Instance.TryPlayOn<SoundsMap>(m => m.Upgrade());

        var pending = 1;
        Action completeOne = () =>
        {
            if (--pending > 0)
            {
                return;
            }
            if (forUnitCollection)
            {
                BlinkUnitIcon();
            }
            OnUpgradeAnimationCompleted();
        };

        foreach (var slot in slots.Where(s => s.gameObject.activeSelf && s.Item != null))
        {
            pending++;
            slot.AnimateItem(itemsTarget.position, true, completeOne);
        }

        foreach (var panel in paramPanels.Where(p => p.gameObject.activeSelf))
        {
            pending++;
            TextV2 nextValue = null;
            // New values are passed only when a map is given and isBusUpgradable is true;
            // otherwise each panel gets null.
            if (paramToTextMap != null && isBusUpgradable)
            {
                paramToTextMap.TryGetValue(panel.UnitUpgradeType, out nextValue);
            }
            panel.AnimateUpgrade(completeOne, nextValue);
        }

        completeOne();
    }

    /// <summary>
    /// Works as a toggle. A click while a balloon is open closes all balloons, including the slot
    /// tutorial ones.
    /// </summary>
    private void OnButtonInfoClicked()
    {
        if (infoBalloon != null)
        {
            CloseEveryInfoBalloons();
            return;
        }

        infoBalloon = MapController.Instance.BalloonMsgManager.SpawnBalloon(GetButtonInfoDescription(), buttonInfo.transform,
            Corners.CornerType.Bottom, true, 3f, true);
        infoBalloon.Closed += () => infoBalloon = null;
    }

    private void OnSlotWithItemClicked(UpgradeItemSlot<CollectableItem> slot)
    {
        var slotIndex = ((CollectableItemSlot)slot).SlotIndex;
        Menu.ReservedItems.RemoveItem(EssenceId, slotIndex);
        Refresh();
    }

    /// <summary>
    /// The button stays held until OnPutItemMenuClosed releases it.
    /// </summary>
    private void OnSlotEmptyClicked(UpgradeItemSlot<CollectableItem> slot)
    {
        var slotIndex = ((CollectableItemSlot)slot).SlotIndex;
        lastClickedSlotIndex = slotIndex;
        CloseEveryInfoBalloons();
        slot.HoldEmptyButton();

        MenuManager.Instance.Present<PutItemMenu>(m =>
        {
            var options = new PutItemMenuOptions();
            // Uses the same CanInsertItemInSlot test as InitSlots, so the list matches the slot's
            // insertable state.
            options.SetItems(ItemStorage.Instance.AvailableInventory.Where(it => CanInsertItemInSlot(slotIndex, it.Item)), m.ItemsHolder);
            options.ArrowPosition = m.transform.InverseTransformPoint(slot.transform.position) + new Vector3(18, 28, 0);
            options.IsItemFromBattleNeeded = item => CanInsertItemInSlot(slotIndex, item);
            m.Init(options);
            // These three subscriptions are removed in OnPutItemMenuClosed, so each presentation
            // adds exactly one set.
            m.ItemSelected += OnPutItemMenuItemSelected;
            m.DisabledPanelPressed += OnPutItemMenuDisabledPanelPressed;
            m.MenuClosed += OnPutItemMenuClosed;
        }, MenuManager.PresentMenuOptions.None);
    }

    /// <summary>
    /// The reservation goes to the remembered slot. The page is not redrawn here; that happens in
    /// OnPutItemMenuClosed.
    /// </summary>
    private void OnPutItemMenuItemSelected(PutItemMenu putItemMenu, PutItemPanel.CollectableItemsWrapper selected, Image listIcon)
    {
        Menu.ReservedItems.AddItem(EssenceId, selected.Item, lastClickedSlotIndex);
        putItemMenu.RaiseMenuClosed();
    }

    private void OnPutItemMenuDisabledPanelPressed(PutItemPanel panel)
    {
        OnDisabledPutItemPanelPressed(lastClickedSlotIndex, panel);
    }

    /// <summary>
    /// Unsubscribes from the menu instance before releasing the held slot button and redrawing, so
    /// the page shows any newly reserved item.
    /// </summary>
    private void OnPutItemMenuClosed(CommonMenu commonMenu, CommonMenu.CloseOptions options)
    {
        var putItemMenu = (PutItemMenu)commonMenu;
        putItemMenu.ItemSelected -= OnPutItemMenuItemSelected;
        putItemMenu.DisabledPanelPressed -= OnPutItemMenuDisabledPanelPressed;
        putItemMenu.MenuClosed -= OnPutItemMenuClosed;

        slots[lastClickedSlotIndex].ReleaseEmptyButton();
        Refresh();
    }
}
