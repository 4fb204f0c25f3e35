/*
 * Spawner for the player's bus. Units paid for through WaterManager are queued and leave through
 * the bus door, whose animation event plays a sound and releases one unit. A static Instance is
 * set in Awake and cleared in OnDestroy. SpawnAction places an item directly at a position and
 * pays first unless the start animation is skipped. Generator and turret items come from their own
 * prefabs; other items are looked up by the type's name.
 */
using UnityEngine;

public class HumanSpawner : CarsDoorSpawner<BattleBus>
{
    [SerializeField] private AudioSource doorAudioSource;

    public static HumanSpawner Instance { get; private set; }

    public override float XPosUnderShooterFire
    {
        // The fire line lies a fixed 156 units right of the spawner.
        get { return transform.position.x + 156f; }
    }

    public WaterManager WaterManager { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    public void InitHumanSpawner(UnitTeam team, BattleBus bus, WaterManager waterManager)
    {
        WaterManager = waterManager;
        // WaterManager is set before the door spawner starts, so purchases can use it.
        InitDoorSpawner(team, bus);
    }

    protected override void StartStateControlCoroutine()
    {
        StartCoroutine(CoMain());
    }

    protected override void SubscribeOnDoorAnimationEvent()
    {
        CarController.Door.OnAnimationEvent += DoorEvent;
    }

    private void DoorEvent(RepaintableAnimation door)
    {
        SoundManager.Instance.TryPlayOn<SoundsCommon>(m=>m.PlayBusDoors(doorAudioSource));
        DoorTriggered();
    }

    protected override bool IsDoorClipEnded()
    {
        return CarController.Door.Ended;
    }

    protected override void PlayDoorAnimator()
    {
        CarController.Door.Restart();
        // Restarts the door clip and plays the door sound with the extra true flag. DoorEvent
        // plays it without the flag.
        SoundManager.Instance.TryPlayOn<SoundsCommon>(m => m.PlayBusDoors(doorAudioSource, true));
    }

    protected override void ResetDoorAnimator()
    {
        CarController.Door.Reset();
    }

    protected override Vector2 GetDoorSpawnXZ()
    {
        var lookDir = GetLookDirection();
        // Spawn X is chosen in a 30-unit band starting 13 units behind the door along the look
        // direction. For the left team (direction 1) and a door at x=200, X falls in 187 to 217. Z
        // falls in 52 to 64.
        var doorPos = CarController.Door.transform.position.x - 13*lookDir;
        var spawnX = Random.Range(doorPos, doorPos + 30*lookDir);
        var spawnZ = Random.Range(52f, 64f);
        return new Vector2(spawnX, spawnZ);
    }

    void SpendResources(CreatureTemplate.CreatureType unitId)
    {
        WaterManager.SpendResources(UnitsManager.Instance.GetUnitCost(unitId));
    }

    public void SpawnFromDoorAndPay(CreatureTemplate.CreatureType unitId)
    {
        // Payment happens when the unit is queued, not when it leaves the door.
        SpendResources(unitId);
        AutoSpawn(unitId);
    }

    public GameObject SpawnAction(CreatureTemplate.CreatureType unitId, Vector3 pos, bool skipStartAnimation = false)
    {
        // Skipping the start animation also skips the payment.
        if (!skipStartAnimation)
            SpendResources(unitId);

        var row = unitId.ToString();

        if (unitId == CreatureTemplate.CreatureType.item_generator)
        {
            var generator = (GeneratorBehaviour)Instantiate(GameController.Instance.GeneratorPrefab, pos, Quaternion.identity);
            generator.Init(UnitTeam.Left);
            return generator.gameObject;
        }

        if (unitId == CreatureTemplate.CreatureType.item_turret)
        {
            var turret = (TurretBehaviour)Instantiate(GameController.Instance.TurretPrefab, pos, Quaternion.identity);
            turret.Init(UnitTeam.Left);
            return turret.gameObject;
        }

        var prefab = GameController.Instance.HolderActionDrops.GetPrefab(row);
        GameObject obj = (GameObject)Instantiate(prefab, pos, Quaternion.identity);
        obj.name = row;

        // Only medkits get extra setup: they heal this spawner's team and receive the skip flag.
        MedkitBehaviour medKit = obj.GetComponent<MedkitBehaviour>();
        if (medKit != null)
        {
            medKit.TeamForHealing = Team;
            medKit.SkipStartAnimation = skipStartAnimation;
        }

        return obj;
    }
}
