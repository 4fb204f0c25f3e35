/*
 * Builds a bus visual from a paint skin, its car parts and a shadow sprite, and releases the
 * loaded skin and part requests when destroyed. Create instantiates the prefab, runs SpawnBus,
 * then SqueezeBus. SpawnBus replaces any previous skin and shadow, and spawns either the current
 * car's equipped parts or a supplied part list through SpawnPart. Parts are tracked in
 * spawnedParts and their ids in partsLoadedByBundle, which OnDestroy walks to cancel part
 * requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BusPresenter : MonoBehaviour
{
    [SerializeField]
    private Sprite shadowSprite;

    private BusSkin skin;
    public BusSkin Skin { get { return skin; } }

    private CarPartWheels wheels;
    public CarPartWheels Wheels { get { return wheels; } }

    public float ShadowZ { get; set; }

    /// <summary>
    /// Handed to skin.SetParentForPart in SpawnPart; entries leave it through RemovePart,
    /// OnPartDied or a full respawn.
    /// </summary>
    private List<CarPartBase> spawnedParts = new List<CarPartBase>();

    public IEnumerable<CarPartSmoke> SmokeByParts
    {
        get
        {
            return spawnedParts.Where(p => p.Smokes != null).SelectMany(p => p.Smokes);
        }
    }

    private SpriteRenderer busShadow;
    private PaintManager.Paint currentLoadedPaint;
    private HashSet<CarPartId> partsLoadedByBundle;

    public event Action<RepaintableAnimation> DoorAnimationEvent = (animation) => { };

    public event Action DoorTopLastFrameReached = () => { };

    /// <summary>
    /// A paint of none falls back to PaintManager's current paint; SqueezeBus must run after
    /// SpawnBus, since it reorders the depths of the spawned children.
    /// </summary>
    public static BusPresenter Create(BusPresenter prefab, float shadowZ = 7, PaintManager.Paint paint = PaintManager.Paint.none, 
        List<OwnedPart> parts = null, int? money = null, int? stamina = null, int? items = null)
    {
        if (paint == PaintManager.Paint.none)
            paint = PaintManager.Instance.Current;
        BusPresenter presenter = Instantiate<BusPresenter>(prefab);
        presenter.ShadowZ = shadowZ;

        presenter.SpawnBus(paint, parts, money, stamina, items);
        presenter.SqueezeBus();
        return presenter;
    }

    private void OnDestroy()
    {
        BusManager.Instance.UnloadSkin(currentLoadedPaint);
        // partsLoadedByBundle is only assigned inside SpawnBus, so it is still null if the object
        // is destroyed before SpawnBus has run.
        if (partsLoadedByBundle == null)
        {
            Debug.LogWarning("wtf? partsLoadedByBundle = null !");
            return;
        }
        foreach (CarPartId id in partsLoadedByBundle)
        {
            BusManager.Instance.CancelRequestPart(id.ToString());
        }
    }

    public void SpawnBus(PaintManager.Paint paint, IEnumerable<OwnedPart> pvpParts = null, int? money = null, int? stamina = null, int? items = null)
    {
        // The old skin is destroyed and unloaded before currentLoadedPaint is overwritten by the
        // new paint.
        if (skin != null)
        {
            Destroy(skin.gameObject);
            BusManager.Instance.UnloadSkin(currentLoadedPaint);
        }
        Game.Instance.UnloadUnusedAssetsInNextFrame();

        skin = BusManager.Instance.LoadSkin(currentLoadedPaint = paint);
 
        // The flag passed to Init is false only when a part list is given with no money, stamina
        // or items override.
        skin.Init(this, pvpParts == null || money != null || stamina != null || items != null, money, stamina, items);
        skin.transform.SetParent(transform, worldPositionStays: false);

        skin.DoorAnimation.OnAnimationEvent += (animation) => DoorAnimationEvent(animation);
        skin.DoorTop.LastFrameReached += () => DoorTopLastFrameReached();

        // Without a list, parts come from the current car's equipped parts, and that path throws
        // if no wheels are spawned.
        if (pvpParts == null)
        {
            SpawnAllParts();
        }
        else
        {
            foreach (var part in spawnedParts)
                Destroy(part.gameObject);
            spawnedParts.Clear();
            wheels = null;

            // A new set is used per spawn, so OnDestroy only sees the ids requested by the latest
            // spawn.
            partsLoadedByBundle = new HashSet<CarPartId>();

            foreach (OwnedPart pvpPart in pvpParts)
                SpawnPart(pvpPart);
        }

        if (busShadow != null)
            Destroy(busShadow.gameObject);

        GameObject gameObjectShadow = new GameObject("BusShadow");
        busShadow = gameObjectShadow.AddComponent<SpriteRenderer>();
        busShadow.sprite = shadowSprite;
        gameObjectShadow.transform.SetParent(transform, worldPositionStays: false);
        gameObjectShadow.transform.localPosition = new Vector3(-151f, -69f, ShadowZ);
    }

    public void SpawnPart(OwnedPart part)
    {
        // PositionID -1 marks a part with no slot; it is detached from the car instead of being
        // spawned.
        if (part.PositionID == -1)
        {
            Debug.LogError("Detected car part without slot. Unexpected situation. Part will be removed from car. Part: " + part.Id, this);
            part.SetNoCar();
            return;
        }

        CarPartPosition position = CarPartPositionsStorage.Default.GetPosition(part.PositionID);
        if (position == null)
        {
            Debug.LogError("Can't place part, because slot not found. Part will be removed from car and slot. Slot id: " + part.PositionID + "; Part: " + part.Id);
            part.SetNoCar();
            return;
        }

        GameObject go = Instantiate(BusManager.Instance.RequestPart(part.Id.ToString()));
      
        CarPartBase comp = go.GetComponent<CarPartBase>();
        partsLoadedByBundle.Add(part.Id);
        comp.Died += OnPartDied;

        skin.SetParentForPart(part, comp, spawnedParts, false);

        // Higher slot ids go to lower z. For example, slot 250 adds -2.5 to z, and together with
        // Vector3.back the part's local z drops by 3.5.
        Vector3 depthOffset = new Vector3(0f, 0f, -position.Id / 100f);
        Vector3 zStack = Vector3.back;
        comp.transform.localPosition += new Vector3(position.Coords.x, position.Coords.y, 0) + zStack + depthOffset;
        // Spawning a wheels part replaces the wheels reference and rebuilds the skin's layer
        // effects.
        if (part.Category == CarPartCategory.BusWheels)
        {
            wheels = comp as CarPartWheels;
            skin.CreateLayerEffects();
        }
    }

    public void RemovePart(OwnedPart ownedPart)
    {
        // The matches are copied with ToList so that spawnedParts can be modified inside the loop.
        var parts = spawnedParts.Where(p => p.OwnedPart == ownedPart).ToList();
        foreach (var part in parts)
        {
            spawnedParts.Remove(part);
            if (wheels == part)
                wheels = null;
            Destroy(part.gameObject);
        }
    }

    private void SpawnAllParts()
    {
        CarId currentCar = BusManager.Instance.CurrentBus;
        CarPartsManager.Instance.EquipPartsWithoutPosition(currentCar, CarPartPositionsStorage.Default.Positions);

        IEnumerable<OwnedPart> parts = CarPartsManager.Instance.GetEquippedParts(currentCar);
        foreach (var part in spawnedParts)
            Destroy(part.gameObject);
        spawnedParts.Clear();

        wheels = null;

        partsLoadedByBundle = new HashSet<CarPartId>();

        foreach (OwnedPart part in parts)
            SpawnPart(part);

        // The check runs after every equipped part has been spawned, so a bus with no wheels part
        // fails here.
        if (wheels == null)
            throw new Exception("BusPresenter.SpawnAllParts(): wheels not found");
    }

    private void OnPartDied(CarPartBase part)
    {
        spawnedParts.Remove(part);
    }

    public void SqueezeBus()
    {
        SqueezeChilds(Skin.transform);
        Skin.CreateLayerEffects();
    }

    private void SqueezeChilds(Transform t)
    {
        // Every transform under t, t included, is ranked by world z and given start + 0.1 * rank,
        // counting from t's own z. For t at z 5 with children at 3 and 8, the new values are 5.1,
        // 5.2 and 5.3. This keeps the order of the children and packs them tightly.
        float interpolateValue = t.position.z;
        var hierarchy = t.GetComponentsInChildren<Transform>(true).OrderBy(c => c.position.z)
                                                                  .Select(c => new { transform = c, pos = interpolateValue += 0.1f })
                                                                  .ToDictionary(k => k.transform, k => k.pos);
        List<Transform> objects = new List<Transform>();
        objects.Add(t);
        // Breadth-first walk from t. Children are queued before the map lookup, so a transform
        // missing from the map is logged and skipped, but its subtree is still visited.
        while (objects.Count > 0)
        {
            Transform current = objects[0];
            objects.RemoveAt(0);
            List<Transform> childs = new List<Transform>();
            foreach (Transform child in current)
                childs.Add(child);
            objects = objects.Concat(childs).ToList();
            if (!hierarchy.ContainsKey(current))
            {
                Debug.LogError("Failed to find needed transform! Object name: " + current.gameObject.name, current);
                continue;
            }
            Vector3 position = current.position;
            position.z = hierarchy[current];
            current.position = position;
        }
    }

    public Queue<CarPartBase> GetWindowsForMakeDamage()
    {
        // Only windows that have HP count. They are returned highest slot id first, and null means
        // none was found.
        var windows = spawnedParts.Where(p => p.Category == CarPartCategory.Window && p.HP != null);
        if (windows.Count() < 1)
            return null;
        windows = windows.OrderByDescending(c => c.OwnedPart.PositionID);
        return new Queue<CarPartBase>(windows);
    }
}
