/*
 * A panel for upgrading one creature at one level through three item slots, each tied to an
 * upgrade type by UnitUpgradeManager.GetUpgradeTypeForSlot. Awake creates the slots, and Init
 * loads the requirement, record and bonus battle, then fills items from the record. The edit
 * button empties and unlocks the slots; clicking an empty slot opens PutItemMenu, whose selection
 * stores the item, flies its icon into the slot and raises ItemInserted. The set-upgrade button
 * checks coins and items, writes values into the record and spends items and coins. It then flies
 * the items to itemsTarget and shows the edit button once all three arrive.
 */
using System;
using System.Collections;
using System.Linq;

using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;

public class UnitUpgradePanel : MonoBehaviour
{
    /// <summary>
    /// Chosen item per slot index, with null meaning empty. Every loop runs indices 0 to 2, so
    /// smallCharPanels needs at least three entries.
    /// </summary>
    private CollectableItem[] items = new CollectableItem[3];
    [SerializeField]
    private Button editButton;
    [SerializeField]
    private RectTransform content;
    [SerializeField]
    private CollectableItemSlot upgradeItemSlotPrefab;
    [SerializeField]
    private HorizontalLayoutGroup itemsGroup;
    [SerializeField]
    private SmallCharacteristicPanel[] smallCharPanels;
    [SerializeField]
    private TextV2 lvlText;
    [SerializeField]
    private TextV2 editButtonText;
    [SerializeField]
    private GreenButton setUpgradeButton;
    [SerializeField]
    private RectMask2D mask;
    [SerializeField]
    private RectMask2D maskItemsGroup;
    private CollectableItemSlot[] slots = new CollectableItemSlot[3];
    /// <summary>
    /// Index of the slot whose PutItemMenu is open; the selection and close handlers receive no
    /// slot, so they act on this index.
    /// </summary>
    private int lastClickedSlotIndex;
    private Transform itemsTarget;
    /// <summary>
    /// Counts items that finished flying in AnimateUpgrade; CoOnAnimateUpgradeCompleted waits for 3
    /// and then resets it to 0.
    /// </summary>
    private int flyingMoneyCounter;
    /// <summary>
    /// Both are filled in Awake. If Init runs before Awake, lvlText ends up empty because
    /// formatting an empty string yields an empty string.
    /// </summary>
    private string levelTextShort = string.Empty;
    private string levelTextLong = string.Empty;
    private CreatureTemplate creature;
    private CreatureTemplate.CreatureType creatureType;
    private UnitUpgradeManager.UnitUpgradeRequirement upgradeRequirement;
    private UnitUpgradeManager.UnitUpgradeRecord upgradeRecord;
    private UnitUpgradeManager.BonusBattle bonusBattle;

    public event Action<UnitUpgradePanel> EditButtonClicked = (a) => { };
    public event Action<UnitUpgradePanel> SetUpgradeButtonClicked = (a) => { };
    public event Action ItemHasReachedPosition = () => { };
    public event Action<CollectableItem, int, int> ItemInserted = (a, b, c) => { }; //item, slotIndex, upgradeLevel
    public event Action<int> SlotCleared = (a) => { };

    //---
    public void Init(Transform itemsTarget, CreatureTemplate.CreatureType creatureType, int level)
    {
        this.itemsTarget = itemsTarget;
        this.creatureType = creatureType;
        this.creature = UnitsManager.Instance.GetCreature(creatureType);
        this.upgradeRequirement = UnitUpgradeManager.Instance.GetRequirement(creatureType, level);
        this.upgradeRecord = UnitUpgradeManager.Instance.GetRecord(creatureType);
        this.bonusBattle = UnitUpgradeManager.Instance.GetBonusBattle(creatureType);
        this.setUpgradeButton.CostNameplate.SetCost(InGameCurrencies.Coins, this.upgradeRequirement.UpgradeCost);
        this.lvlText.text = string.Format(this.levelTextShort, level);
        this.InitSlots();
    }

    private void Awake()
    {
        this.editButton.onClick.AddListener(this.OnEditItemsButtonClicked);
        this.setUpgradeButton.onClick.AddListener(this.OnSetUpgradeButtonClicked);
        this.editButtonText.text = LocalizationManager.Instance.Get("gui.menu.upgrade.clear");

        this.levelTextShort = LocalizationManager.Instance.Get("gui.menu.levelNumber");
        this.levelTextLong = LocalizationManager.Instance.Get("gui.menu.editLevelNumber");

        this.CreateSlots();
    }

    public void Show(float duration)
    {
        this.content.gameObject.SetActive(true);
        // Slides content to local y 0; Hide moves it to -200, and the two form an open/closed
        // pair.
        this.content.DOAnchorPosY(0f, duration);
    }

    public void Hide(float duration)
    {
        // OnKill also fires when the tween is killed early, so content is deactivated even if the
        // slide is interrupted.
        this.content.DOAnchorPosY(-200, duration).OnKill(() =>
        {
            this.content.gameObject.SetActive(false);
        }
        );
    }

    /// <summary>
    /// Instant versions of Show and Hide that set the same end positions with no tween.
    /// </summary>
    public void Show()
    {
        this.content.gameObject.SetActive(true);
        this.content.SetAnchoredPosY(0f);
    }

    public void Hide()
    {
        this.content.gameObject.SetActive(false);
        this.content.SetAnchoredPosY(-200f);
    }

    public void Shift(float duration, bool withMask = false)
    {
        // Content jumps 61 units above its current local position and slides back to y 0 in 0.3
        // seconds. The mask clips it only when withMask is true and is turned off when the slide
        // completes.
        this.mask.enabled = withMask;
        this.content.localPosition += new Vector3(0, 61, 0);
        this.content.DOLocalMoveY(0f, 0.3f).OnComplete(() =>
            {
                this.mask.enabled = false;
            }
        );
    }

    //---
    private void OnEditItemsButtonClicked()
    {
        // Entering edit mode empties every slot, so all three items must be picked again. It also
        // slides the slot row in from the left and switches the label to the long level format.
        this.editButton.gameObject.SetActive(false);
        this.setUpgradeButton.gameObject.SetActive(true);

        this.UnlockSlots();
        this.ClearSlots();
        this.RefreshSlots();

        this.AnimateItemsGroupFromLeft(() => { });

        this.lvlText.text = string.Format(this.levelTextLong, this.upgradeRequirement.UpgradeLevel);

        this.EditButtonClicked(this);
    }

    private void OnSetUpgradeButtonClicked()
    {
        // Coins are checked before items, so when both are missing only the money warning shows.
        if (!this.EnoughMoneyForChangeStats())
        {
            WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get("gui.btn.needmoney"));
            return;
        }
        if (!this.AllItemsInserted())
        {
            WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get("gui.menu.upgrade.needItems"));
            return;
        }
        this.setUpgradeButton.gameObject.SetActive(false);

        this.LockSlots();
        //проходимся по апгрейдам в слоте
        for (int i = 0; i < 3; i++)
        {
            // Each slot's item value for its upgrade type is stored in the record at this level.
            // The bonus battle is rebuilt from the whole record on every pass, so after the loop
            // it reflects all three values.
            UnitUpgradeManager.UpgradeType upType = UnitUpgradeManager.GetUpgradeTypeForSlot(i, this.creature);
            //устанавливаем их в рекорд
            this.upgradeRecord.SetUpgrade(upType, this.upgradeRequirement.UpgradeLevel,
                this.items[i].GetValue(upType));
            //забираем
            this.bonusBattle.SetFromUpgradeRecord(this.upgradeRecord);
            // One unit of each item leaves storage, but items[i] is not cleared, so RefreshSlots
            // during the animation still sees all slots filled.
            ItemStorage.Instance.RemoveItem(this.items[i].Id, 1);
        }
        // Coins are removed only after every slot is written, and EnoughMoneyForChangeStats
        // already confirmed the balance covers the cost.
        MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, this.upgradeRequirement.UpgradeCost);
        //отправляем новые
        PVPManager.Instance.NeedSendDeck = true;
        //анимируем заклёпки
        this.AnimateUpgrade();
        this.lvlText.text = string.Format(this.levelTextShort, this.upgradeRequirement.UpgradeLevel);
        this.SetUpgradeButtonClicked(this);
    }

    public void RefreshSlots()
    {
        // For each slot, SetItem's second flag is true only when the slot is empty and some
        // available inventory item passes CanInsertItemInSlot. A filled slot always gets false.
        // The small panel shows the slot's upgrade type with its current item, which may be null.
        this.RefreshSetUpgradeButton();
        bool thereIsSomethingToInsert = false;
        for (int i = 0; i < 3; i++)
        {
            thereIsSomethingToInsert = this.items[i] == null &&
                ItemStorage.Instance.AvailableInventory.Any(it => this.CanInsertItemInSlot(i, it.Item));
            this.slots[i].SetItem(this.items[i], thereIsSomethingToInsert);
            this.smallCharPanels[i].Init(UnitUpgradeManager.GetUpgradeTypeForSlot(i, this.creature), this.items[i]);
        }
    }

    /// <summary>
    /// Rebuilds items from the saved record: for each slot it reads the stored value for the slot's
    /// type at this level and gets a matching abstract item from ItemStorage. Visuals change only
    /// on a later RefreshSlots.
    /// </summary>
    public void ResetSlots()
    {
        //устанавливаем айтемы в слоты из рекорда
        for (int i = 0; i < 3; i++)
        {
            UnitUpgradeManager.UpgradeType upType = UnitUpgradeManager.GetUpgradeTypeForSlot(i, this.creature);
            int value = this.upgradeRecord.GetUpgrade(upType, this.upgradeRequirement.UpgradeLevel);
            CollectableItem item = ItemStorage.Instance.GetAbstractItem(upType, value, true);
            this.items[i] = item;
        }
    }

    // Init

    private void InitSlots()
    {
        for (int i = 0; i < 3; i++)
        {
            // Each slot receives its index here, and the click handlers later read it back as
            // SlotIndex.
            this.slots[i].InitCollectableItemSlot(Game.Instance.RewardResources.ItemIcons, this.creatureType, i);
        }

        this.ResetSlots();
    }

    // Slots
    private void ClearSlots()
    {
        for (int i = 0; i < 3; i++)
        {
            this.ClearSlot(i);
        }
    }

    private void ClearSlot(int slotIndex)
    {
        // Only the data changes; callers must run RefreshSlots to update the visuals.
        this.items[slotIndex] = null;
    }

    private void SetItemToSlot(CollectableItem item, int slotIndex)
    {
        this.items[slotIndex] = item;
    }

    private void LockSlots()
    {
        for (int i = 0; i < 3; i++)
        {
            this.LockSlot(i);
        }
    }

    private void LockSlot(int slotIndex)
    {
        this.slots[slotIndex].Lock();
    }

    private void UnlockSlots()
    {
        for (int i = 0; i < 3; i++)
        {
            this.UnlockSlot(i);
        }
    }

    private void UnlockSlot(int slotIndex)
    {
        this.slots[slotIndex].Unlock();
    }

    private void CreateSlots()
    {
        for (int i = 0; i < 3; i++)
        {
            this.CreateSlot(i);
        }
    }

    private void CreateSlot(int slotIndex)
    {
        // Slots start locked and are parented without keeping world position, so the layout group
        // places them. They are created once in Awake and reused by every Init.
        CollectableItemSlot slot = UnityEngine.Object.Instantiate(this.upgradeItemSlotPrefab);
        slot.Lock();
        slot.transform.SetParent(this.itemsGroup.transform, false);
        slot.ClickedEmpty += this.OnUpgradeSlotEmptyClicked;
        slot.ClickedItem += this.OnUpgradeSlotWithItemClicked;
        this.slots[slotIndex] = slot;
    }

    private void OnUpgradeSlotWithItemClicked(UpgradeItemSlot<CollectableItem> slot)
    {
        // The cast holds for the slots made in CreateSlot, which are the only ones subscribed to
        // this handler.
        CollectableItemSlot colSlot = slot as CollectableItemSlot;
        this.ClearSlot(colSlot.SlotIndex);
        this.RefreshSlots();

        this.SlotCleared(colSlot.SlotIndex);
    }

    private void OnUpgradeSlotEmptyClicked(UpgradeItemSlot<CollectableItem> slot)
    {
        CollectableItemSlot colSlot = slot as CollectableItemSlot;
        int slotIndex = colSlot.SlotIndex;

        // Remembered because the PutItemMenu callbacks get no slot. HoldEmptyButton is paired with
        // ReleaseEmptyButton in OnPutItemMenuClosed.
        this.lastClickedSlotIndex = slotIndex;

        slot.HoldEmptyButton();
        MenuManager.Instance.Present<PutItemMenu>(m =>
        {
            // Only items effective for this creature with a nonzero value for this slot's upgrade
            // type are offered.
            var ofHoleType = ItemStorage.Instance.AvailableInventory
                    .Where(item => this.CanInsertItemInSlot(slotIndex, item.Item));
            var options = new PutItemMenuOptions();
            options.SetItems(ofHoleType, m.ItemsHolder);

            // The arrow sits at the slot in the menu's local space, offset by (18, 28). The menu
            // uses the top corner when the arrow is above half the HUD height: with a height of
            // 600, y 350 gives Top and y 250 gives Bottom.
            options.ArrowPosition = m.transform.InverseTransformPoint(slot.transform.position) + new Vector3(18, 28, 0);
            options.IsItemFromBattleNeeded = (item) => true;
            options.Corner = (options.ArrowPosition.y > ScreenUtils.GetHUDHeight() / 2) ? 
                Corners.CornerType.Top : Corners.CornerType.Bottom;
            m.Init(options);
            // Both handlers are removed in OnPutItemMenuClosed, so each presentation adds and
            // removes exactly one pair.
            m.MenuClosed += this.OnPutItemMenuClosed;
            m.ItemSelected += this.OnPutItemMenuItemSelected;
        });
    }

    private void OnPutItemMenuItemSelected(PutItemMenu putItemMenu, PutItemPanel.CollectableItemsWrapper itemObject, Image itemImageFromPanel)
    {
        // Other wrapper modes only log a warning and return, leaving the slot empty and not
        // closing the menu from here.
        if (itemObject.Mode != PutItemPanel.CollectableItemsWrapper.WrapperMode.Item)
        {
            Debug.LogWarning("Deleted no item selection for upgradable menu. Type: " + itemObject.Mode);
            return;
        }

        // The data is set before the animation, so AllItemsInserted sees the item immediately.
        this.SetItemToSlot(itemObject.Item, this.lastClickedSlotIndex);

        Vector3 from = itemImageFromPanel.transform.position;
        RectTransform to = (RectTransform)this.slots[this.lastClickedSlotIndex].transform;
        Vector3 toPos = to.position;

        // A temporary copy of the selected icon is parented to this panel and excluded from
        // layout. It starts at the icon's position and is destroyed when its tween ends, after the
        // slots refresh.
        Image copy = Instantiate(CommonUIPrefabs.Instance.Image, transform, false);
        RectTransform copyRect = copy.rectTransform;
        copyRect.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
        copyRect.localPosition = copyRect
                .InverseTransformPoint(from);
        copy.sprite = itemImageFromPanel.sprite;
        copy.SetNativeSize();
        copyRect.gameObject.SetActive(true);

        // The target is the slot's position in this panel's local space plus half the slot size.
        // For example, a 100 by 100 slot adds (50, 50).
        copyRect.DOLocalMove(this.transform.InverseTransformPoint(toPos) + (Vector3)(to.rect.size / 2), 0.16f)
            .SetEase(Ease.OutBack)
            .OnKill(() =>
            {
                this.RefreshSlots();
                Destroy(copyRect.gameObject);
            });

        putItemMenu.RaiseMenuClosed();

        // ItemInserted is raised right away, before the 0.16 second flight finishes.
        this.ItemInserted(itemObject.Item, this.lastClickedSlotIndex, this.upgradeRequirement.UpgradeLevel);
    }

    private void OnPutItemMenuClosed(CommonMenu commonMenu, CommonMenu.CloseOptions options)
    {
        PutItemMenu putItemMenu = (PutItemMenu)commonMenu;
        // The handlers are removed before releasing the slot, so a later menu does not call back
        // into this panel twice.
        putItemMenu.MenuClosed -= this.OnPutItemMenuClosed;
        putItemMenu.ItemSelected -= this.OnPutItemMenuItemSelected;

        this.slots[this.lastClickedSlotIndex].ReleaseEmptyButton();
    }

    //---
    private void AnimateUpgrade()
    {
        Sequence seq = DOTween.Sequence();
        for (int i = 0; i < 3; i++)
        {
            CollectableItemSlot slot = this.slots[i];
            // The target is jittered by integer Random.Range, whose upper bound is exclusive: x
            // from -20 to 19 and y from -40 to 39. It is computed when the sequence is built, not
            // at launch.
            Vector3 destPos = this.itemsTarget.position + new Vector3(UnityEngine.Random.Range(-20, 20), UnityEngine.Random.Range(-40, 40), 0);
            // Items launch 0.15 seconds apart, at 0, 0.15 and 0.3 seconds. Each arrival raises
            // ItemHasReachedPosition and counts toward flyingMoneyCounter.
            seq.InsertCallback(i * 0.15f, () =>
            {
                slot.AnimateItem(destPos, false, () =>
                    {
                        this.ItemHasReachedPosition();
                        this.flyingMoneyCounter++;
                    });
                this.RefreshSlots();
            });
        }

        // The coroutine polls once per frame. If an item never reports arrival, the counter stays
        // below 3 and the edit button stays hidden.
        this.StartCoroutine(this.CoOnAnimateUpgradeCompleted());
    }

    private IEnumerator CoOnAnimateUpgradeCompleted()
    {
        while (this.flyingMoneyCounter < 3)
            yield return null;
        this.flyingMoneyCounter = 0;

        this.editButton.gameObject.SetActive(true);
    }

    private void AnimateItemsGroupFromLeft(Action onComplete)
    {
        // The layout group and size fitter are disabled so they do not snap the row back during
        // the tween, and the mask clips it. All three are restored on complete.
        this.itemsGroup.enabled = false;
        this.itemsGroup.GetComponent<ContentSizeFitter>().enabled = false;
        this.maskItemsGroup.enabled = true;

        Vector3 localEndPos = this.itemsGroup.transform.localPosition;
        // Start x is end x minus half the parent's width and half the row's width. For example,
        // end 0, parent 400 and row 300 give -350, just left of the parent for centered pivots.
        float distanceX = localEndPos.x - (((RectTransform)this.itemsGroup.transform.parent).rect.width / 2 + ((RectTransform)this.itemsGroup.transform).rect.width / 2);
        Vector3 localStartPos = localEndPos;
        localStartPos.x = distanceX;
        this.itemsGroup.transform.localPosition = localStartPos;

        this.itemsGroup.transform.DOLocalMoveX(localEndPos.x, 0.3f).OnComplete(
            () =>
        {
            this.itemsGroup.enabled = true;
            this.itemsGroup.GetComponent<ContentSizeFitter>().enabled = true;
            this.maskItemsGroup.enabled = false;
            onComplete();
        }
        );
    }

    //Build up
    private bool EnoughMoneyForChangeStats()
    {
        // Uses >=, so a balance exactly equal to the cost is enough.
        return MoneyManager.Instance.Coins >= this.upgradeRequirement.UpgradeCost;
    }

    private bool AllItemsInserted()
    {
        return this.items.All(item => item != null);
    }

    private void RefreshSetUpgradeButton()
    {
        // The button is only grayed; OnSetUpgradeButtonClicked still rechecks the items and shows
        // a warning.
        this.setUpgradeButton.IsGray = !this.AllItemsInserted();
    }

    /// <summary>
    /// Leaves edit mode without saving: items come back from the record, slots lock and the buttons
    /// swap back. Storage and coins are untouched.
    /// </summary>
    public void CancelEditMode()
    {
        this.ResetSlots();
        this.LockSlots();
        this.RefreshSlots();
        this.lvlText.text = string.Format(this.levelTextShort, this.upgradeRequirement.UpgradeLevel);
        this.editButton.gameObject.SetActive(true);
        this.setUpgradeButton.gameObject.SetActive(false);
    }

    //---
    private bool CanInsertItemInSlot(int slotIndex, CollectableItem item)
    {
        if (!item.IsEffectiveForUnit(this.creature))
        {
            return false;
        }
        // An effective item with value 0 for the slot's type is rejected. RefreshSlots and the
        // PutItemMenu filter share this rule.
        return item.GetValue(UnitUpgradeManager.GetUpgradeTypeForSlot(slotIndex, this.creature)) != 0;
    }
    
    /// <summary>
    /// Each event is reset to a no-op rather than null, so raising it stays valid without a null
    /// check.
    /// </summary>
    public void ClearEventSubscribers()
    {
        this.EditButtonClicked = (a) => { };
        this.SetUpgradeButtonClicked = (a) => { };
        this.ItemHasReachedPosition = () => { };
        this.ItemInserted = (a, b, c) => { }; //item, slotIndex, upgradeLevel
        this.SlotCleared = (a) => { };
    }
}
