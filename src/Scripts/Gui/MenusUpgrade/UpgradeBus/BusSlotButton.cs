/*
 * Drives one slot button on the bus upgrade screen, showing either the current paint or the car
 * part fitted in one of the slot's positions on the current bus. Setup stores the slot's type, ID,
 * positions and viewport and wires the base class click events; InitBusButton then reads manager
 * state to pick the item, sprite holder and notification. Clicks that pass the on-screen check
 * open a PutItemMenu whose selection and close handlers equip parts or change paint, while part
 * slots other than the wheel that hold an item remove it directly. Changes are reported through
 * the four events, which start with empty handlers so they can be raised without null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class BusSlotButton : UpgradeItemSlot<PutItemPanel.CollectableItemsWrapper>
{
    public enum ButtonType
    {
        None,
        Paint,
        Shield,
        Step,
        Tube,
        Wheel,
        TopPipe
    }

    public event Action BusRepainted = () => { };
    /// <summary>
    /// The bool is false when a part is removed by clicking its slot and true when a wheel is
    /// swapped for another.
    /// </summary>
    public event Action<OwnedPart, bool> PartRemoved = (a, b) => { };
    public event Action<OwnedPart> PartPlaced = a => { };
    public event Action OpeningPutItemMenu = () => { };

    private static readonly Vector3 PutItemMenuOffset = new Vector3(18, 28, 0);

    [SerializeField]
    private SpriteHolder paintHolder;
    [SerializeField]
    private SpriteHolder carParts;
    [SerializeField]
    private Image notification;
    [SerializeField]
    private BusUpgradeScriptable scriptable;

    private ButtonType buttonType;
    private string slotID;
    /// <summary>
    /// Checked in array order by CurrentPart and GetPositionForPlacePart; each ID is matched to a
    /// category through CarPartPositionsStorage.
    /// </summary>
    private int[] availablePositionIDs;
    private RectTransform viewport;
    private BusSlotButtonShieldPanel shieldPanel;

    public string SlotID
    {
        get { return slotID; }
    }

    /// <summary>
    /// Returns the first fitted part found by walking availablePositionIDs in order, or null when
    /// every position on the current bus is empty; with positions [3, 7] and a part only in 7, the
    /// part in 7 is returned.
    /// </summary>
    private OwnedPart CurrentPart
    {
        get
        {
            return availablePositionIDs
                .Select(positionID => CarPartsManager.Instance.GetPartInPosition(BusManager.Instance.CurrentBus, positionID))
                .FirstOrDefault(part => part != null);
        }
    }

    /// <summary>
    /// Paint slots name their sprite after the current paint and part slots after the part ID's
    /// ToString; None falls back to the base class name.
    /// </summary>
    protected override string GetSpriteName()
    {
        switch (buttonType)
        {
            case ButtonType.Paint:
                return PaintManager.SpriteName(Item.Paint);
            case ButtonType.Shield:
            case ButtonType.Step:
            case ButtonType.Tube:
            case ButtonType.Wheel:
            case ButtonType.TopPipe:
               return  Item.Part.ToString();
        }


        return base.GetSpriteName();

    }

    /// <summary>
    /// The bool passed to the scriptable selects the normal empty sprite here and the held variant
    /// in the method below.
    /// </summary>
    protected override Sprite GetSpriteForEmptyItem()
    {
        return scriptable.GetEmptyButtonSprite(buttonType, false);
    }

    protected override Sprite GetSpriteForHoldEmptyItem()
    {
        return scriptable.GetEmptyButtonSprite(buttonType, true);
    }

    /// <summary>
    /// Must run before InitBusButton, which looks the slot up by slotID and reads the fields set
    /// here. The click handlers are added on every call.
    /// </summary>
    public void Setup(BusManager.Slot slot, RectTransform viewport)
    {
        buttonType = slot.ButtonType;
        slotID = slot.ID;
        availablePositionIDs = slot.AvailablePositionIDs;
        this.viewport = viewport;

        ClickedItem += OnSlotWithItemClicked;
        ClickedEmpty += OnEmptySlotClicked;
    }

    public void InitBusButton()
    {
        // The marker is cleared first so a locked slot never keeps one; for part slots it stays
        // hidden until SetNewParts runs.
        notification.gameObject.SetActive(false);
        var slot = BusManager.Instance.GetSlot(slotID);
        var isUnlocked = slot.IsUnlocked;
        // Locked slots are hidden and skip all item setup.
        gameObject.SetActive(isUnlocked);
        if (!isUnlocked)
        {
            return;
        }

        PutItemPanel.CollectableItemsWrapper item = null;
        SpriteHolder holder = null;
        var hasAvailableParts = false;
        switch (buttonType)
        {
            case ButtonType.Paint:
                // Paint always gets an item, the current paint, so it never shows the
                // available-parts hint.
                InitSpriteStateForBtnWithItem = true;
                item = new PutItemPanel.CollectableItemsWrapper(PaintManager.Instance.Current, 1, paintHolder);
                holder = paintHolder;
                hasAvailableParts = false;

                notification.gameObject.SetActive(PaintManager.Instance.HaveNewPaint);

                break;
            case ButtonType.Shield:
            case ButtonType.Step:
            case ButtonType.Tube:
            case ButtonType.Wheel:
            case ButtonType.TopPipe:

                // Among part slots only the wheel starts in the with-item sprite state.
                InitSpriteStateForBtnWithItem = buttonType == ButtonType.Wheel;

                var part = CurrentPart;
                if (part != null)
                {
                    item = new PutItemPanel.CollectableItemsWrapper(part.Id, 1, carParts);
                }

                holder = carParts;
                var availableIDs = FindFreeSuitablePartsID();
                var hasAvailable = availableIDs.Any();
                // The available-parts hint applies only to an empty slot: an empty Step slot with
                // two free step parts yields item null and true, while a filled slot yields false
                // whatever is free.
                hasAvailableParts = part == null && hasAvailable;

                break;
        }

        // The shield badge is refreshed last, after the item is set, from the slot's current part.
        Init(holder);
        SetItem(item, hasAvailableParts);
        CheckShieldPanel();
    }

    public void SetNewParts(List<OwnedPart> parts)
    {
        // Paint slots ignore part lists; their marker follows PaintManager.HaveNewPaint instead.
        var buttonWithItem = buttonType == ButtonType.Paint;
        if (buttonWithItem)
        {
            return;
        }

        notification.gameObject.SetActive(parts.Count > 0);
    }

    private bool IsPositionForCategory(int positionID, CarPartCategory category)
    {
        return CarPartPositionsStorage.Default.GetPosition(positionID).Category == category;
    }

    /// <summary>
    /// Picks the first position, in array order, whose category matches the part and which is empty
    /// on the current bus; First throws InvalidOperationException when none qualifies, so callers
    /// rely on a free matching position existing.
    /// </summary>
    private int GetPositionForPlacePart(OwnedPart part)
    {
        return availablePositionIDs
            .Where(positionID => IsPositionForCategory(positionID, part.Category))
            .First(positionID => CarPartsManager.Instance.GetPartInPosition(BusManager.Instance.CurrentBus, positionID) == null);
    }

    /// <summary>
    /// Free parts whose category fits at least one of this slot's positions, as IDs; used both for
    /// the empty-slot hint and for the menu list.
    /// </summary>
    private IEnumerable<CarPartId> FindFreeSuitablePartsID()
    {
        return CarPartsManager.Instance.GetFreeParts().Where(part => availablePositionIDs.Any(positionID => IsPositionForCategory(positionID, part.Category))).Select(part => part.Id);
    }

    /// <summary>
    /// True as soon as any part in the reward fits any position category of this slot; a reward
    /// with no car parts gives false.
    /// </summary>
    private bool IsRewardSuitableForSlot(QuestReward reward)
    {
        foreach (var carPartId in reward.CarPartsList)
        {
            var category = CarPartsManager.GetCategory(carPartId);
            var suitable = availablePositionIDs.Any(positionID => IsPositionForCategory(positionID, category));
            if (suitable)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Unlike FindFreeSuitablePartsID this includes parts already fitted, so the wheel menu can
    /// list and mark the one currently on the bus.
    /// </summary>
    public IEnumerable<CarPartId> FindAllSuitableOwnedPartsIDs()
    {
        return CarPartsManager.Instance.GetOwnedParts(part => availablePositionIDs.Any(positionID => IsPositionForCategory(positionID, part.Category))).Select(part => part.Id);
    }

    private void OnEmptySlotClicked(UpgradeItemSlot<PutItemPanel.CollectableItemsWrapper> slot)
    {
        switch (buttonType)
        {
            case ButtonType.Paint:
            case ButtonType.Wheel:
                // Paint and wheel slots are not expected to be empty, so this path throws for
                // them.
                throw new Exception(buttonType + " slot can't be empty");

            case ButtonType.Shield:
            case ButtonType.Step:
            case ButtonType.Tube:
            case ButtonType.TopPipe:

                // Buttons near or past the viewport edge ignore the click.
                if (!IsButtonOnScreen())
                {
                    break;
                }

                // The empty button stays held while the menu is open and is released in
                // OnPutItemMenuClosed.
                HoldEmptyButton();
                SetNewPartsShowed();

                OpeningPutItemMenu();
                MenuManager.Instance.Present<PutItemMenu>(m =>
                {
                    var options = new PutItemMenuOptions();
                    options.SetParts(FindFreeSuitablePartsID(), m.CarPartsHolder);
                    // The slot's world position is converted into the menu's local space and
                    // shifted by PutItemMenuOffset so the arrow points at this button.
                    options.ArrowPosition = m.transform.InverseTransformPoint(slot.transform.position) + PutItemMenuOffset;
                    options.IsRewardSuitable = IsRewardSuitableForSlot;
                    options.DenyTimeBoxButton = true;
                    m.Init(options);
                    // Handlers are attached per presentation and detached in OnPutItemMenuClosed,
                    // so each open menu reports to this slot only once.
                    m.MenuClosed += OnPutItemMenuClosed;
                    m.ItemSelected += OnPutItemMenuItemSelected;
                }, MenuManager.PresentMenuOptions.None);
                break;
        }
    }

    /// <summary>
    /// Shows a "+N" shield badge for shield slots whose fitted part has a non-zero Shield value,
    /// e.g. "+5" for 5; the panel is created lazily once under ButtonWithItem and afterwards only
    /// toggled.
    /// </summary>
    private void CheckShieldPanel()
    {
        if (buttonType != ButtonType.Shield)
        {
            return;
        }

        var part = CurrentPart;
        if (part == null || part.Info.Shield == 0)
        {
            if (shieldPanel != null)
            {
                shieldPanel.gameObject.SetActive(false);
            }
            return;
        }

        if (shieldPanel == null)
        {
            shieldPanel = scriptable.CreateShieldPanel(ButtonWithItem.transform);
        }

        shieldPanel.gameObject.SetActive(true);
        shieldPanel.UpdateValue("+" + part.Info.Shield);
    }

    /// <summary>
    /// Hides this slot's marker and clears the new flag on each part BusManager reports as new for
    /// this slot; the red-mark refresh is raised only when at least one part was cleared.
    /// </summary>
    private void SetNewPartsShowed()
    {
        notification.gameObject.SetActive(false);
        var slotList = BusManager.Instance.GetNewPartsInSlot(SlotID).ToList();
        if (slotList.Count < 1)
        {
            return;
        }

        foreach (var part in slotList)
        {
            part.RenoveNew();
        }

        BusManager.Instance.RaiseRequireRedMarkRefresh();
    }

    private void OnSlotWithItemClicked(UpgradeItemSlot<PutItemPanel.CollectableItemsWrapper> slot)
    {
        switch (buttonType)
        {
            // A wheel is replaced rather than removed, so clicking it opens the menu with every
            // suitable owned wheel and marks the fitted one as selected.
            case ButtonType.Wheel:

                if (!IsButtonOnScreen())
                {
                    break;
                }

                HoldItemButton();
                SetNewPartsShowed();

                OpeningPutItemMenu();
                MenuManager.Instance.Present<PutItemMenu>(m =>
                {
                    var options = new PutItemMenuOptions();
                    options.SetParts(FindAllSuitableOwnedPartsIDs(), m.CarPartsHolder);
                    options.ArrowPosition = m.transform.InverseTransformPoint(slot.transform.position) + PutItemMenuOffset;
                    options.IsSelected = c => c.Part == Item.Part;
                    m.Init(options);
                    m.MenuClosed += OnPutItemMenuClosed;
                    m.ItemSelected += OnPutItemMenuItemSelected;
                }, MenuManager.PresentMenuOptions.None);
                break;

            case ButtonType.Paint:

                if (!IsButtonOnScreen())
                {
                    break;
                }

                HoldItemButton();
                // Opening the paint menu counts as seeing new paint, so the flag and marker are
                // cleared and red marks are refreshed.
                PaintManager.Instance.HaveNewPaint = false;
                notification.gameObject.SetActive(false);
                BusManager.Instance.RaiseRequireRedMarkRefresh();

                OpeningPutItemMenu();
                MenuManager.Instance.Present<PutItemMenu>(m =>
                {
                    var options = new PutItemMenuOptions();
                    options.SetPaints(m.PaintsHolder);
                    options.ArrowPosition = m.transform.InverseTransformPoint(slot.transform.position) + PutItemMenuOffset;
                    m.Init(options);
                    m.MenuClosed += OnPutItemMenuClosed;
                    m.ItemSelected += OnPutItemMenuItemSelected;
                }, MenuManager.PresentMenuOptions.None);
                break;

            case ButtonType.Shield:
            case ButtonType.Step:
            case ButtonType.Tube:
            case ButtonType.TopPipe:

                // Other part slots with an item unequip it at once without a menu; the removal is
                // reported with false and the PvP deck is marked for resending.
                var part = CurrentPart;
                if (part == null)
                {
                    throw new Exception("Button with item clicked, but part not found. Button type: " + buttonType);
                }

                part.SetNoCar();
                PartRemoved(part, false);
                PVPManager.Instance.NeedSendDeck = true;
                break;
        }
    }

    /// <summary>
    /// Applies the player's choice, then closes the menu in every branch, including when the choice
    /// equals what is already shown.
    /// </summary>
    private void OnPutItemMenuItemSelected
        (PutItemMenu putItemMenu, PutItemPanel.CollectableItemsWrapper selected, Image listIcon)
    {
        switch (buttonType)
        {
            case ButtonType.Paint:
                // Repainting only on a real change avoids a needless rebuild; InitBusButton then
                // refreshes the sprite and marker.
                if (PaintManager.Instance.Current != selected.Paint)
                {
                    PaintManager.Instance.Current = selected.Paint;
                    BusRepainted();
                    InitBusButton();
                }
                break;

            case ButtonType.Wheel:
                // The fitted wheel is removed first so its position is empty when
                // GetPositionForPlacePart looks for a free spot.
                if (Item.Part != selected.Part)
                {
                    var part = CurrentPart;
                    if (part == null)
                    {
                        throw new Exception("Wheel. Button with item clicked, but part not found. Button type: " + buttonType);
                    }

                    part.SetNoCar();
                    PartRemoved(part, true);

                    var newPart = CarPartsManager.Instance.GetFreeOwnedPart(selected.Part);
                    if (newPart == null)
                    {
                        throw new Exception("Wheel. Part clicked but actualy not found: " + selected.Part);
                    }

                    CarPartsManager.Instance.EquipPart(BusManager.Instance.CurrentBus, newPart, GetPositionForPlacePart(newPart));
                    PartPlaced(newPart);
                }
                break;

            case ButtonType.Shield:
            case ButtonType.Step:
            case ButtonType.Tube:
            case ButtonType.TopPipe:
                // Item is null for an empty slot, which always leads to equipping the selection.
                if (Item == null || Item.Part != selected.Part)
                {
                    var newPart = CarPartsManager.Instance.GetFreeOwnedPart(selected.Part);

                    if (newPart == null)
                    {
                        throw new Exception("Part clicked but actualy not found: " + selected.Part);
                    }

                    CarPartsManager.Instance.EquipPart(BusManager.Instance.CurrentBus, newPart, GetPositionForPlacePart(newPart));
                    PartPlaced(newPart);
                }
                break;
        }

        putItemMenu.RaiseMenuClosed();
    }

    private void OnPutItemMenuClosed(CommonMenu commonMenu, CommonMenu.CloseOptions options)
    {
        // The cast holds because this handler is only attached to PutItemMenu instances.
        var putItemMenu = (PutItemMenu)commonMenu;
        putItemMenu.MenuClosed -= OnPutItemMenuClosed;
        putItemMenu.ItemSelected -= OnPutItemMenuItemSelected;

        // Releases the same button the click handler held: the item button for paint and wheel,
        // the empty button for the rest.
        switch (buttonType)
        {
            case ButtonType.Paint:
            case ButtonType.Wheel:
                ReleaseItemButton();
                break;

            case ButtonType.Shield:
            case ButtonType.Step:
            case ButtonType.Tube:
            case ButtonType.TopPipe:
                ReleaseEmptyButton();
                break;
        }
    }

    /// <summary>
    /// Compares the button's world-space horizontal centre with the viewport's left and right
    /// edges, each moved inward by a 12-unit margin; only x is checked. With edges at 0 and 300, a
    /// centre of 10 fails and 150 passes.
    /// </summary>
    private bool IsButtonOnScreen()
    {
        var RT = (RectTransform)transform;
        var min = viewport.TransformPoint(viewport.rect.xMin, 0, 0).x;
        var max = viewport.TransformPoint(viewport.rect.xMax, 0, 0).x;
        var current = RT.TransformPoint(RT.rect.center).x;

        var edge = 12f;
        return min + edge < current && current < max - edge;
    }
}
