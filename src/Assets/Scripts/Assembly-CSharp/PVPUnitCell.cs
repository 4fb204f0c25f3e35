/*
 * A deck slot that shows one creature, or none, with its sprite, floor and level icon, and passes
 * clicks and drags of its unit to an IEditDeckMediator. A cell is empty when CreatureType is None,
 * and empty cells ignore clicks and drag starts. When set up through the place-holder Init, Lock
 * follows the menu's state: it hides the floor and level icon and blocks input outside EditTeam.
 * The nested PlaceHolderMediator holds the drop rules. Dropping on the same cell does nothing, and
 * dragging out of any cell empties the source. Dropping onto a cell pushes out its occupant, then
 * either adds a hired unit or moves the unit between cells.
 */
using System;
using Regiment;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class PVPUnitCell : EditDeckColleague, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [SerializeField] Image unitImage;
    [SerializeField] Image floor;
    [SerializeField] SpriteHolder units;
    [SerializeField] MaterialGroupReplacer materialReplacer;
    [SerializeField] PrefabInstance prefabInstanceUnitLevelIcon;

    /// <summary>
    /// True only for an occupation set with isFake; cleared whenever the cell is emptied.
    /// </summary>
    bool isFake = false;
    /// <summary>
    /// Set only for a drag that started on an occupied, unlocked cell, so drag and end-drag events
    /// of refused drags are ignored.
    /// </summary>
    bool isDragging = false;
    bool isLocking = false;

    public bool IsFakeOccupation
    {
        get { return isFake; }
    }

    public bool IsCellOccupied
    {
        get { return CreatureType != CreatureTemplate.CreatureType.None; }
    }

    public MaterialGroupReplacer MaterialReplacer
    {
        get { return materialReplacer; }
    }

    public CreatureTemplate.CreatureType CreatureType { get; private set; }

    new public void Init(IEditDeckMediator mediator)
    {
        base.Init(mediator);
    }

    /// <summary>Older edit team screen: the cell's unit was taken out, or moved to another cell.</summary>
    public Action<CreatureTemplate.CreatureType, PVPUnitCell> ResetUnit = delegate { };
    public Action<CreatureTemplate.CreatureType, PVPUnitCell, PVPUnitCell> UpdateUnitCell = delegate { };

    public void Init(PVPMenuPlaceHolder placeHolder, int index, PVPMenu menu)
    {
        base.Init(new PlaceHolderMediator(placeHolder));
        // The subscription stays for the menu's lifetime: any mode other than EditTeam locks the
        // cell.
        menu.StateChanged += (state, instantly) => Lock(state != PVPMenu.MenuMode.EditTeam);
    }

    public void SetCell(CreatureTemplate.CreatureType creatureType, bool isFake)
    {
        SetValue(creatureType, isFake);
    }

    public void ResetCell()
    {
        SetValue(CreatureTemplate.CreatureType.None);
    }

    public void Lock(bool setLock)
    {
        isLocking = setLock;
        // Unlocking brings back the floor and level icon only for occupied cells. Locking leaves
        // the unit image itself visible.
        if (setLock)
        {
            floor.gameObject.SetActive(false);
            GetUnitLevelIcon().gameObject.SetActive(false);
        }
        else
        {
            if (IsCellOccupied)
            {
                floor.gameObject.SetActive(true);
                GetUnitLevelIcon().Init(CreatureType);
            }
        }
    }

    /// <summary>
    /// Passing None also clears isFake, whatever the argument says.
    /// </summary>
    public void SetValue(CreatureTemplate.CreatureType creatureType, bool isFake = false)
    {
        if (creatureType == CreatureTemplate.CreatureType.None)
        {
            this.isFake = false;
            CreatureType = CreatureTemplate.CreatureType.None;
            unitImage.sprite = null;
            unitImage.gameObject.SetActive(false);
            GetUnitLevelIcon().gameObject.SetActive(false);
            floor.gameObject.SetActive(false);
        }
        else
        {
            this.isFake = isFake;
            CreatureType = creatureType;
            unitImage.sprite = units.GetSprite(creatureType.ToString());
            unitImage.gameObject.SetActive(true);
            GetUnitLevelIcon().Init(creatureType);
            floor.gameObject.SetActive(true);
        }
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        // Releasing at the end of a drag can also report a click; this check keeps that release
        // from emptying the cell.
        if (eventData.dragging)
        {
            return;
        }

        if (CreatureType == CreatureTemplate.CreatureType.None)
        {
            return;
        }

        if (isLocking)
        {
            return;
        }

        Mediator.OnClick(this);
    }

    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        if (CreatureType == CreatureTemplate.CreatureType.None)
        {
            return;
        }

        if (isLocking)
        {
            return;
        }

        isDragging = true;
        Mediator.OnBeginDrag(this);
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        if (!isDragging)
        {
            return;
        }

        if (isLocking)
        {
            return;
        }

        Mediator.OnDrag(eventData.pointerEnter != null ? eventData.pointerEnter.GetComponent<PVPUnitCell>() : null);
    }

    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        if (!isDragging)
        {
            return;
        }

        if (isLocking)
        {
            return;
        }

        isDragging = false;
        Mediator.OnEndDrag(this, eventData.pointerEnter != null ? eventData.pointerEnter.GetComponent<PVPUnitCell>() : null);
    }

    private UnitLevelIcon unitLevelIcon;

    private UnitLevelIcon GetUnitLevelIcon()
    {
        return unitLevelIcon ?? (unitLevelIcon = prefabInstanceUnitLevelIcon.GetInstance<UnitLevelIcon>());
    }

    /// <summary>
    /// Drags of the older PVP edit team screen (EditTeamView): the place holder carries the dragged unit, and the hire
    /// buttons and cells tell the screen what changed through their SetUnit, ResetUnit and UpdateUnitCell.
    /// </summary>
    public class PlaceHolderMediator : IEditDeckMediator
    {
        private readonly PVPMenuPlaceHolder placeHolder;

        public PlaceHolderMediator(PVPMenuPlaceHolder placeHolder)
        {
            this.placeHolder = placeHolder;
        }

        public void OnBeginDrag(EditDeckColleague from)
        {
            var cell = from as PVPUnitCell;
            // The source is either a cell or a PVPHireButton; any other colleague throws
            // InvalidCastException.
            placeHolder.SetValue(cell != null ? cell.CreatureType : ((PVPHireButton)from).ProvidedUnit);
        }

        public void OnDrag(EditDeckColleague to)
        {
        }

        public void OnEndDrag(EditDeckColleague from, EditDeckColleague to)
        {
            // Read before the place holder is cleared on the next lines.
            var unit = placeHolder.SelectedUnit;
            var fromCell = from as PVPUnitCell;
            var toCell = to as PVPUnitCell;
            var button = from as PVPHireButton;
            placeHolder.SetValue(CreatureTemplate.CreatureType.None);
            // Also catches a hire button dropped outside any cell: fromCell and toCell are then
            // both null, so nothing changes.
            if (toCell == fromCell)
            {
                return;
            }

            // Only a cell dragged outside reaches here; it is emptied through OnClick, the same as
            // a tap.
            if (toCell == null)
            {
                OnClick(fromCell);
                return;
            }

            // The occupant is pushed out first. This is reported through the button's ResetUnit
            // when hiring, or through the target cell's ResetUnit when moving.
            if (toCell.IsCellOccupied)
            {
                (button != null ? button.ResetUnit : toCell.ResetUnit)(toCell.CreatureType, toCell);
            }

            // Example: moving unit X from cell A to occupied cell B. B's old unit gets ResetUnit,
            // B shows X, A is emptied, and UpdateUnitCell(X, A, B) fires.
            toCell.SetCell(unit, false);
            if (button != null)
            {
                button.SetUnit(unit, toCell);
            }
            else
            {
                fromCell.ResetCell();
                fromCell.UpdateUnitCell(unit, fromCell, toCell);
            }
        }

        /// <summary>
        /// Takes the unit out of the cell and reports it through the cell's ResetUnit; from must be
        /// a PVPUnitCell.
        /// </summary>
        public void OnClick(EditDeckColleague from)
        {
            var cell = (PVPUnitCell)from;
            var unit = cell.CreatureType;
            cell.ResetCell();
            cell.ResetUnit(unit, cell);
        }
    }
}
