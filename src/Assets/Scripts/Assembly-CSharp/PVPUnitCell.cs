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

    bool isFake = false;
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

    public void Lock(bool setLock)
    {
        isLocking = setLock;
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

        Mediator.OnDrag(eventData.pointerEnter.GetComponent<PVPUnitCell>());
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
        Mediator.OnEndDrag(this, eventData.pointerEnter.GetComponent<PVPUnitCell>());
    }

    private UnitLevelIcon unitLevelIcon;

    private UnitLevelIcon GetUnitLevelIcon()
    {
        return unitLevelIcon ?? (unitLevelIcon = prefabInstanceUnitLevelIcon.GetInstance<UnitLevelIcon>());
    }
}
