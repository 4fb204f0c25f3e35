/*
 * Gives access to a bus body's renderers, door animations and layers, and shows the roof items
 * when asked. It also parents bought parts under the right layer and builds the layer effects.
 * Init must run before CreateLayerEffects, which reads the presenter's wheels.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The bus body in one paint: its layers, the doors, the roof items, and the parts mounted on it.
public class BusSkin : MonoBehaviour
{
    public enum DoorTopAnimation
    {
        open,
        close,
        ArrowOpen,
        ArrowClose,
    }

    [SerializeField] private SpriteRenderer skinFront;
    [SerializeField] private RepaintableAnimation doorAnimation;
    [SerializeField] private RepaintableAnimation doorTop;
    /// <summary>
    /// Indexed by the enum's integer value (open 0, close 1, ArrowOpen 2, ArrowClose 3), so the
    /// array order must match the enum order.
    /// </summary>
    [SerializeField] private SpriteHolder[] doorTopAnimations;
    [SerializeField] private CarLayer[] layers;
    [SerializeField] private Transform layerHolder;
    [SerializeField] private BusRoof_ItemsHolder roofItems;

    private BusPresenter presenter;

    public SpriteRenderer SkinFront
    {
        get { return skinFront; }
    }

    public RepaintableAnimation DoorAnimation
    {
        get { return doorAnimation; }
    }

    public RepaintableAnimation DoorTop
    {
        get { return doorTop; }
    }

    public CarLayer LayerFront
    {
        get { return GetLayer(CarLayer.LayerType.Front); }
    }

    public CarLayer LayerBack
    {
        get { return GetLayer(CarLayer.LayerType.Back); }
    }

    public DoorTopAnimation CurrentDoorTopAnimation { get; private set; }

    public CarLayersEffects LayerEffects { get; private set; }

    public void Init(BusPresenter presenter, bool showRoofItems, int? money, int? stamina, int? items)
    {
        this.presenter = presenter;
        // When the roof items are not shown, the holder is switched off and its items are not
        // initialised.
        roofItems.gameObject.SetActive(showRoofItems);
        if (showRoofItems)
        {
            roofItems.Init(this, money, stamina, items);
        }
    }

    public CarLayer GetLayer(CarLayer.LayerType type)
    {
        // Returns the first layer of the given type; if there is none, First throws
        // InvalidOperationException.
        return layers.First(l => l.Type == type);
    }

    public void SetDoorTopAnimation(DoorTopAnimation animation)
    {
        CurrentDoorTopAnimation = animation;
        doorTop.Init(doorTopAnimations[(int)animation]);
    }

    public void SetParentForPart(OwnedPart part, CarPartBase partObject, List<CarPartBase> spawnedParts, bool worldPositionStays)
    {
        partObject.Init(part);
        // Wheels hang straight under the bus, while other parts go under the layer set on their
        // own prefab.
        var parent = part.Category == CarPartCategory.BusWheels ? transform : GetLayer(partObject.Layer).transform;
        partObject.transform.SetParent(parent, worldPositionStays);
        spawnedParts.Add(partObject);
    }

    public void CreateLayerEffects()
    {
        // Without Init, presenter is null and this throws NullReferenceException.
        LayerEffects = new CarLayersEffects(
            presenter.Wheels.transform,
            LayerBack.transform,
            GetLayer(CarLayer.LayerType.Middle).transform,
            LayerFront.transform,
            layerHolder);
    }
}
