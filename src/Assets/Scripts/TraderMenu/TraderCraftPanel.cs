/*
 * Runs a three-slot crafting panel: the player fills each slot from a PutItemMenu, and each filled
 * slot shows the item's primary stat next to a cost from a CraftingController. The craft button
 * spends that cost and starts a staged animation in which the items fly into the machine one after
 * another. When the last item lands, four coroutines start at once: the machine animation, the
 * fade, the chest spawn that actually performs the craft, and the sound. The parent menu is locked
 * from the start of the flight until the chest is spawned. Once every chest is opened, a click on
 * the reward fade sends the rewards and resets the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TraderCraftPanel : MonoBehaviour
{
    /// <summary>
    /// Both delays count from the moment the last item lands, because the coroutines that use them
    /// are started together in OnItemsFlyingAnimationCompleted.
    /// </summary>
    [SerializeField] private float fadeDelay = 1.17f;
    [SerializeField] private float spawnChestDelay = 1.17f;

    /// <summary>
    /// Indexed by slot index, so entry i belongs to slot i and there must be at least three of
    /// them.
    /// </summary>
    [SerializeField] private SmallCharacteristicPanel[] smallCharPanels;
    [SerializeField] private HorizontalLayoutGroup slotsGroup;
    [SerializeField] private TextV2 textCraft;
    [SerializeField] private GreenButton buttonCraft;
    [SerializeField] private CostNameplate craftCost;

    [SerializeField] private CollectableItemSlot prefabItemSlot;
    [SerializeField] private ChestPlace prefabChestPlace;

    private List<CollectableItemSlot> slots = new List<CollectableItemSlot>();
    /// <summary>
    /// The put-item menu callbacks do not carry the slot, so the close and selection handlers read
    /// the slot from this index.
    /// </summary>
    private int lastClickedSlotIndex;
    /// <summary>
    /// Created by CoSpawnChest and destroyed again in OnCraftRewardFadeClicked.
    /// </summary>
    private ChestPlace chestPlace;
    private CommonMenu parentMenu;
    private RawImage craftRewardFade;
    private Transform craftRewardFadeTransform;
    private CraftingController craftingController;
    private Image craftMachinePart;
    private Animator craftMachineAnimator;

    /// <summary>
    /// Both events start with empty handlers, so they can be invoked without a null check.
    /// </summary>
    public event Action CraftAnimationStarted = () => { };
    public event Action CraftAnimationFinished = () => { };

    private IEnumerable<CollectableItem> InsertedItems
    { 
        get 
        {
            // Evaluated lazily, so each enumeration reflects the slots as they are at that moment.
            return slots.Where(s => s.Item != null).Select(s => s.Item);
        }
    }

    private IEnumerable<InventoryItem> InsertedInventory
    {
        get
        {
            return ItemStorage.ConvertItemListToInventory(InsertedItems);
        }
    }

    private IEnumerable<InventoryItem> AvailableInventoryForInsert
    {
        get
        {
            // Inventory not already inserted, minus legendary items; it feeds the put-item list
            // and decides how empty slots are refreshed.
            return ItemStorage.Instance.GetAvailableInventory(InsertedInventory).Where(i => i.Item.Type != ItemType.LegendaryItem);
        }
    }

    private bool HasEmptySlot
    {
        get
        {
            return slots.Any(s => s.Item == null);
        }
    }

    private void Awake()
    {
        textCraft.text = LocalizationManager.Instance.Get("menu.craft.craft") + ':';
        buttonCraft.onClick.AddListener(OnCraftButtonClicked);

        CreateSlots();
    }

    public void Init(CommonMenu parentMenu, RawImage craftRewardFade, Image craftMachinePart, Animator craftMachineAnimator)
    {
        this.parentMenu = parentMenu;
        this.craftRewardFade = craftRewardFade;
        this.craftRewardFadeTransform = craftRewardFade.transform;
        this.craftMachinePart = craftMachinePart;
        this.craftMachineAnimator = craftMachineAnimator;

        Clear();
    }

    public void Clear()
    {
        foreach (var slot in slots)
        {
            slot.SetItem(null, true);
        }
        // A fresh controller is built on every clear, so each craft starts with a new one.
        craftingController = new CraftingController(ItemStorage.Instance);
        UpdateElements();
        DisableCharPanels();
    }

    private void CreateSlots()
    {
        const int numOfSlots = 3;
        if (slots.Count > 0)
            throw new Exception("slots.Count > 0");

        // Destroy is deferred to the end of the frame, so childCount does not shrink during this
        // loop and GetChild(i) stays valid.
        for (int i = 0; i < slotsGroup.transform.childCount; i++)
        {
            var childToDestroy = slotsGroup.transform.GetChild(i);
            Destroy(childToDestroy.gameObject);
        }
        for (int i = 0; i < numOfSlots; i++)
        {
            // The slot index i matches the slot's position in both slots and smallCharPanels.
            var slot = Instantiate(prefabItemSlot, slotsGroup.transform, false);
            slot.InitCollectableItemSlot(Game.Instance.RewardResources.ItemIcons, null, i);
            slot.ClickedEmpty += OnSlotEmptyClicked;
            slot.ClickedItem += OnSlotWithItemClicked;
            slots.Add(slot);
        }
    }

    private void OnSlotEmptyClicked(UpgradeItemSlot<CollectableItem> obj)
    {
        var slot = (CollectableItemSlot)obj;
        var index = slot.SlotIndex;
        lastClickedSlotIndex = index;
        // The empty button stays held while the menu is open; OnPutItemMenuClosed releases it.
        slot.HoldEmptyButton();

        MenuManager.Instance.Present<PutItemMenu>(m =>
        {
            var options = new PutItemMenuOptions();
            options.SetItems(AvailableInventoryForInsert, m.ItemsHolder);
            var worldCorners = new Vector3[4];
            ((RectTransform)slot.transform).GetWorldCorners(worldCorners);
            // Unity's corner order is bottom-left, top-left, top-right, bottom-right, so this is
            // the middle of the bottom edge, e.g. (0,0) and (100,0) give (50,0).
            var worldCenter = (worldCorners[0] + worldCorners[3]) / 2f;
            options.ArrowPosition = m.transform.InverseTransformPoint(worldCenter) + new Vector3(0f, 5f, 0f);
            options.DenySellerButton = true;
            options.Corner = Corners.CornerType.Top;
            m.Init(options);
            // Both handlers are removed again in OnPutItemMenuClosed.
            m.MenuClosed += OnPutItemMenuClosed;
            m.ItemSelected += OnPutItemMenuItemSelected;
        }, MenuManager.PresentMenuOptions.None);
    }

    private void OnSlotWithItemClicked(UpgradeItemSlot<CollectableItem> obj)
    {
        var slot = (CollectableItemSlot)obj;
        // Clicking a filled slot simply empties it.
        SetSlotItem(slot.SlotIndex, null);
    }

    private void DisableCharPanels()
    {
        foreach (var item in smallCharPanels)
        {
            item.gameObject.SetActive(false);
        }
    }

    private void OnPutItemMenuClosed(CommonMenu commonMenu, CommonMenu.CloseOptions options)
    {
        var putItemMenu = (PutItemMenu)commonMenu;
        putItemMenu.MenuClosed -= OnPutItemMenuClosed;
        putItemMenu.ItemSelected -= OnPutItemMenuItemSelected;
        slots[lastClickedSlotIndex].ReleaseEmptyButton();
    }

    private void OnPutItemMenuItemSelected(PutItemMenu putItemMenu, PutItemPanel.CollectableItemsWrapper itemObject, UnityEngine.UI.Image itemImageFromPanel)
    {
        SoundManager.Instance.TryPlayOn<SoundsCommon>(m => m.MenuShow());

        var item = itemObject.Item;
        var itemImageOriginTransform = itemImageFromPanel.transform;
        var itemImageOriginPosition = itemImageOriginTransform.position;
        var slot = slots[lastClickedSlotIndex];
        var slotRect = (RectTransform)slot.transform;
        var slotPositionGlobal = slotRect.position;

        // A temporary copy of the picked icon flies from the list to the slot and is destroyed
        // when the tween ends.
        var newImage = Instantiate(CommonUIPrefabs.Instance.Image, transform, false);
        var newImageRect = newImage.rectTransform;
        // ignoreLayout keeps any layout group on the panel from repositioning the flying image.
        newImageRect.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
        newImageRect.position = itemImageOriginPosition;
        newImage.sprite = itemImageFromPanel.sprite;
        newImage.SetNativeSize();
        newImageRect.gameObject.SetActive(true);

        // Закрываем меню после взятия; если закрыть до начала анимации, то полетит чёрный квадрат импровизированной иконки
        parentMenu.Lock();
        // The target is the slot's pivot position plus half its size; OnKill fires when the tween
        // finishes or is killed, so the slot is filled and the menu unlocked either way.
        newImageRect.DOLocalMove(transform.InverseTransformPoint(slotPositionGlobal) + (Vector3)(slotRect.rect.size / 2), 0.16f)
            .SetEase(Ease.OutBack).OnKill(() =>
            {
                SetSlotItem(slot.SlotIndex, item);
                Destroy(newImageRect.gameObject);
                parentMenu.Unlock();
            });
        // Closing the menu here also runs OnPutItemMenuClosed, which releases the held button
        // while the flight continues.
        putItemMenu.RaiseMenuClosed();
    }

    private void UpdateElements()
    {
        var hasAvailableInventory = AvailableInventoryForInsert.Any();
        foreach (var slot in slots)
        {
            if (slot.Item == null)
            {
                // Only empty slots are refreshed, with a flag saying whether anything is left to
                // insert.
                slot.SetItem(null, hasAvailableInventory);
            }
        }

        // The button is only grayed, not disabled, so a click with an empty slot still reaches the
        // warning in OnCraftButtonClicked.
        var canCraft = !HasEmptySlot;
        Disabler.SetUIElementGrayscale(buttonCraft.transform, !canCraft);
        buttonCraft.RequireGlow = canCraft;

        UpdateCraftCost();
    }

    private QuestReward GetCraftCost()
    {
        // The cost is computed from whatever is inserted, even when fewer than three slots are
        // filled.
        var craftCost = craftingController.GetCraftCost(InsertedItems);
        return craftCost;
    }

    private void UpdateCraftCost()
    {
        var craftCost = GetCraftCost();
        this.craftCost.SetCost(craftCost.CurrencyType, craftCost.CurrencyAmount);
    }

    private void SetCraftButtonLocked(bool isLocked)
    {
        // Unlike UpdateElements, this also toggles interactability, so clicks are blocked during
        // the animation.
        Disabler.SetUIElementInteractableOrGrayscale(buttonCraft, !isLocked);
        buttonCraft.RequireGlow = !isLocked;
    }

    private void SetSlotItem(int index, CollectableItem item)
    {
        var slot = slots[index];
        slot.SetItem(item, false);

        smallCharPanels[index].gameObject.SetActive(item != null);
        if (item != null)
        {
            smallCharPanels[index].Init(item.GetPrimaryStat(), item);
        }

        // Every slot change refreshes the empty slots, the button state and the cost.
        UpdateElements();
    }

    private void OnCraftButtonClicked()
    {
        if (HasEmptySlot)
        {
            WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get("gui.menu.upgrade.needItems"));
            return;
        }

        var cost = GetCraftCost();
        // If spending fails, nothing else changes and the items stay in their slots.
        if (!Billing.ShopUtils.TrySpendCurrency(cost, true, false))
            return;

        BeginCraftAnimation();
    }

    private void BeginCraftAnimation()
    {
        CraftAnimationStarted.Invoke();
        parentMenu.Lock();
        SetCraftButtonLocked(true);

        var itemsDestPosition = craftMachinePart.rectTransform.GetWorldCenter();
        var sequence = DOTween.Sequence();
        // перелетают в центр и исчезают
        for (int i = 0; i < slots.Count; ++i)
        {
            var itemSlot = slots[i];
            Action completeCallback = null;
            // Only the last slot's landing continues the sequence; with three slots the flights
            // start at 0, 0.15 and 0.30 seconds.
            if (i == slots.Count - 1)
            {
                completeCallback = () => OnItemsFlyingAnimationCompleted();
            }
            // The for-loop variable is shared across iterations, so the closures need this copy to
            // see their own index.
            var indexCopy = i;
            sequence.InsertCallback(i * 0.15f, () =>
            {
                smallCharPanels[indexCopy].gameObject.SetActive(false);
                // Integer Random.Range excludes its maximum, so the offsets fall in -20..20 and
                // -10..10.
                var randomOffset = new Vector3(UnityEngine.Random.Range(-20, 21), UnityEngine.Random.Range(-10, 11), 0f);
                itemSlot.AnimateItem(itemsDestPosition + randomOffset, false, () =>
                {
                    // The machine blinks once for each item that arrives.
                    BlinkCraftMachine();
                    completeCallback?.Invoke();
                });
            });
        }
    }

    private void OnItemsFlyingAnimationCompleted()
    {
        StartCoroutine(CoAnimateMachine());
        StartCoroutine(CoFade());
        StartCoroutine(CoSpawnChest());
        StartCoroutine(CoPlayCraftSound());
    }

    private System.Collections.IEnumerator CoAnimateMachine()
    {
        craftMachineAnimator.enabled = true;
        // The clip restarts from nearly zero, and the one-frame yield lets the state info reflect
        // the new state before polling begins.
        craftMachineAnimator.Play("CraftMachine", 0, 0.0001f);
        yield return null;
        var animState = craftMachineAnimator.GetCurrentAnimatorStateInfo(0);

        while (animState.normalizedTime < 1f)
        {
            yield return null; 
            animState = craftMachineAnimator.GetCurrentAnimatorStateInfo(0);
        }

        // The animator is disabled once the clip reaches normalized time 1, which freezes the
        // machine on its final pose.
        craftMachineAnimator.enabled = false;
    }

    private System.Collections.IEnumerator CoFade()
    {
        yield return new WaitForSeconds(fadeDelay);
        craftRewardFade.gameObject.SetActive(true);
        craftRewardFade.SetAlpha(0f);
        // The reward fade rises to 0.6 over 0.3 s while the parent's fade image drops from 0.6 to
        // 0; that image is then hidden and reset to 0.6.
        craftRewardFade.DOFade(0.6f, 0.3f);
        parentMenu.FadeImage.gameObject.SetActive(true);
        parentMenu.FadeImage.SetAlpha(0.6f);
        parentMenu.FadeImage.DOFade(0f, 0.3f).OnComplete(() =>
        {
            parentMenu.FadeImage.SetAlpha(0.6f);
            parentMenu.FadeImage.gameObject.SetActive(false);
        });
    }

    private System.Collections.IEnumerator CoSpawnChest()
    {
        yield return new WaitForSeconds(spawnChestDelay);
        chestPlace = Instantiate(prefabChestPlace, craftRewardFadeTransform, false);
        chestPlace.transform.position = craftMachinePart.rectTransform.GetWorldCenter();
        chestPlace.Prepare();
        chestPlace.AnimateChestsMove = true;

        // The craft happens only here, after the delay; the slots still hold the items because
        // Clear runs later.
        var reward = craftingController.Craft(InsertedItems.ToList());
        // The split reward spawns from a single position, 107 units below the chest place.
        chestPlace.GiveRewardAndSpawnChests(QuestRewardSplit.Split(reward), new Vector3[] { new Vector3(0f, -107f, 0f) }, DropManager.RandomSeed.Common);
        parentMenu.Unlock();
    }

    private System.Collections.IEnumerator CoPlayCraftSound()
    {
        yield return new WaitForSeconds(0.53f);
        SoundManager.Instance.TryPlayOn<SoundsMap>(m => m.Craft());
    }

    public void OnCraftRewardFadeClicked()
    {
        // Clicks are ignored until every chest has been opened.
        if(!chestPlace.DidOpenAllChests)
            return;

        parentMenu.FadeImage.gameObject.SetActive(true);
        chestPlace.SendAllRewards(false);
        Destroy(chestPlace.gameObject);

        craftRewardFade.gameObject.SetActive(false);

        SetCraftButtonLocked(false);
        // Clear empties the slots and builds a new controller for the next craft.
        Clear();

        CraftAnimationFinished();
    }

    private void BlinkCraftMachine()
    {
        craftMachinePart.GetOrAddComponent<Blinker>().Blink();
    }
}
