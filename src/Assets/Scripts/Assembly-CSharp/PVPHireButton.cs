/*
 * A unit button for building a PVP deck. SetValue binds a creature type and a drag mediator and
 * shows the unit's icon, cost and level icon, or blanks them for None. Two separate block flags,
 * by cell and by water, combine so the button is usable only when neither is set. The blocked
 * state is kept as the enabled flag of the material replacer, which each pointer and drag handler
 * checks first, ignoring input while it is true. Pressing shifts the content group down, and drags
 * go to the mediator along with the PVPUnitCell under the pointer, or null.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class PVPHireButton : EditDeckColleague, IPointerDownHandler, IPointerEnterHandler,
    IPointerExitHandler, IPointerUpHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    /// <summary>
    /// Anchored Y of the content group while pressed; 0 is the resting position.
    /// </summary>
    private const int VerticalOffset = -8;

    [SerializeField] Image unitIcon;
    [SerializeField] TextV2 costText;
    [SerializeField] SpriteHolder units;
    [SerializeField] RectTransform group;
    [SerializeField] MaterialGroupReplacer buttonBlockReplacer;
    [SerializeField] PrefabInstance prefabInstanceUnitLevelIcon;

    /// <summary>
    /// Set on pointer down and cleared on pointer up, so coming back onto the button while still
    /// held shows the pressed offset again.
    /// </summary>
    bool isPressed = false;
    bool blockedByCell = false;
    bool blockedByWater = false;

    public CreatureTemplate.CreatureType ProvidedUnit { get; private set; }

    public int UnitCost { get; private set; }

    /// <summary>Older edit team screen: this button's unit was dropped on a cell, or it pushed out the cell's unit.</summary>
    public Action<CreatureTemplate.CreatureType, PVPUnitCell> SetUnit = delegate { };
    public Action<CreatureTemplate.CreatureType, PVPUnitCell> ResetUnit = delegate { };

    /// <summary>
    /// Uses the place-holder drag flow by wrapping the place holder in
    /// PVPUnitCell.PlaceHolderMediator.
    /// </summary>
    public void Init(CreatureTemplate.CreatureType creatureType, PVPMenuPlaceHolder placeHolder)
    {
        SetValue(creatureType, new PVPUnitCell.PlaceHolderMediator(placeHolder));
    }

    /// <summary>
    /// Clears both block flags, the pressed state and the replacer, so a reused button starts
    /// active. It then shows either an empty slot or the unit's sprite, its cost from UnitsManager
    /// and its level icon.
    /// </summary>
    public void SetValue(CreatureTemplate.CreatureType creatureType, IEditDeckMediator mediator)
    {
        Init(mediator);
        blockedByCell = false;
        blockedByWater = false;
        isPressed = false;
        buttonBlockReplacer.enabled = false;
        if (creatureType == CreatureTemplate.CreatureType.None)
        {
            ProvidedUnit = CreatureTemplate.CreatureType.None;
            UnitCost = 0;
            unitIcon.sprite = null;
            costText.text = string.Empty;
            GetUnitLevelIcon().gameObject.SetActive(false);
        }
        else
        {
            ProvidedUnit = creatureType;
            UnitCost = UnitsManager.Instance.GetUnitCost(creatureType).Amount;
            unitIcon.sprite = units.GetSprite(creatureType.ToString());
            costText.text = UnitCost.ToString();
            GetUnitLevelIcon().Init(creatureType);
        }
    }

    public void BlockButtonByCell(bool blocked)
    {
        blockedByCell = blocked;
        CheckActivating();
    }

    public void BlockButtonByWater(bool blocked)
    {
        blockedByWater = blocked;
        CheckActivating();
    }

    private void CheckActivating()
    {
        // Example: water blocked and cell free gives SetActive(false), which enables the replacer,
        // so every handler returns early.
        SetActive(!blockedByWater && !blockedByCell);
    }

    private void SetActive(bool active)
    {
        buttonBlockReplacer.enabled = !active;
    }

    /// <summary>
    /// Hovering alone does not move the group; only a press still held when the pointer returns
    /// puts the offset back.
    /// </summary>
    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        if (buttonBlockReplacer.enabled)
        {
            return;
        }

        if (isPressed)
        {
            UpdateOffset(true);
        }
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        if (buttonBlockReplacer.enabled)
        {
            return;
        }

        // Leaving resets the offset but keeps isPressed, so re-entering before release shows the
        // pressed look again.
        UpdateOffset(false);
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        if (buttonBlockReplacer.enabled)
        {
            return;
        }

        isPressed = false;
        UpdateOffset(false);
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        if (buttonBlockReplacer.enabled)
        {
            return;
        }

        isPressed = true;
        UpdateOffset(true);
    }

    private void UpdateOffset(bool down)
    {
        group.SetAnchoredPosY(down ? VerticalOffset : 0);
    }

    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        if (buttonBlockReplacer.enabled)
        {
            return;
        }

        Mediator.OnBeginDrag(this);
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        if (buttonBlockReplacer.enabled)
        {
            return;
        }

        // pointerEnter is the object under the pointer; anything that is not a PVPUnitCell, or
        // nothing at all, reaches the mediator as null.
        Mediator.OnDrag(eventData.pointerEnter != null ? eventData.pointerEnter.GetComponent<PVPUnitCell>() : null);
    }

    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        if (buttonBlockReplacer.enabled)
        {
            return;
        }

        Mediator.OnEndDrag(this, eventData.pointerEnter != null ? eventData.pointerEnter.GetComponent<PVPUnitCell>() : null);
    }

    private UnitLevelIcon unitLevelIcon;

    private UnitLevelIcon GetUnitLevelIcon()
    {
        // Created on first use and cached, so SetValue with None still gets an instance to hide.
        return unitLevelIcon ?? (unitLevelIcon = prefabInstanceUnitLevelIcon.GetInstance<UnitLevelIcon>());
    }
}
