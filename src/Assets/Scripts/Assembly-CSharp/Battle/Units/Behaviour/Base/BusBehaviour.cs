/*
 * Turns the attached BattleBus into a base unit. Init reads shield and durability from BusManager,
 * builds a health bar from the bus HP and the HP of window parts that absorb shield damage,
 * listens for the bus's slow-down event and registers the unit. Each hit subtracts health and
 * passes any drop in shield to those parts in queue order. On death it unregisters, locks the
 * spawner door, raises BaseDestroyed and plays a staged explosion that ends with
 * ExplosionsFinished. BeginVictoryMove instead stops spawning and drives the bus off once the
 * driver's walk-off object goes inactive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PRILEVIO.Battle.Units.Stats;
using UnityEngine;

public class BusBehaviour : CommonBaseBehaviour
{
    public const float BusWidth = 300f;
    public const float BusHalfWidth = BusWidth / 2;
    public const float BusRight = -197f;
    public const float BusExtraHalfWidthForAttackers = 10f;
    public const float BusMinZ = 72f;
    
    private const int HealthBarWidth = 60;
    private const float BusCenterX = -347f;


    [SerializeField] private GameObject explosionOnDeath;
    private AnimationEventHandler explosion1;
    private AnimationEventHandler explosion2;
    private AnimationEventHandler explosion3;
    private AnimationEventHandler explosion4;

    /// <summary>
    /// Shield value after the last hit; CheckDamageForShieldParts compares against it to find how
    /// much shield each hit removed.
    /// </summary>
    private int lastShieldValue;
    /// <summary>
    /// Parts that absorb shield damage, front one first; set to null once emptied, so later checks
    /// return at once.
    /// </summary>
    private Queue<CarPartBase> partsForDamage;
    
    public event Action ExplosionsFinished = () => { };

    public event Action BusInited = () => { };

    public override CreatureTemplate.CreatureType CreatureType
    {
        get { return CreatureTemplate.CreatureType.h_base; }
    }

    public BattleBus Bus { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        Bus = GetComponent<BattleBus>();
    }

    /// <summary>
    /// Unregisters whenever the component is disabled; the null check covers a GameController that
    /// no longer exists.
    /// </summary>
    private void OnDisable()
    {
        if (GameController.Instance != null)
        {
            GameController.Instance.UnitRegister.UnregisterUnit(this);
        }
    }

    /// <summary>
    /// Reads Bus.Presenter and Bus.CarAudioSource, so it relies on Awake having set Bus.
    /// </summary>
    public override void Init(UnitTeam team)
    {
        base.Init(team);

        explosion1 = explosionOnDeath.transform.Find("explosion1").GetComponent<AnimationEventHandler>();
        explosion2 = explosionOnDeath.transform.Find("explosion2").GetComponent<AnimationEventHandler>();
        explosion3 = explosionOnDeath.transform.Find("explosion3").GetComponent<AnimationEventHandler>();
        explosion4 = explosionOnDeath.transform.Find("explosion4").GetComponent<AnimationEventHandler>();

        Width = 320f;
        Depth = 1000;

        // Shield counts placed parts only, while durability uses the full source;
        // RestoreFullShield then fills the shield to its maximum.
        lastShieldValue = BusManager.Instance.GetFeatureValue(BusManager.Feature.Shield,
            BusManager.FeatureSource.PlacedParts, BusManager.FeatureLevel.Current);

        var basicHealth = BusManager.Instance.GetFeatureValue(BusManager.Feature.Durability,
            BusManager.FeatureSource.Full, BusManager.FeatureLevel.Current);

        HealthPoints = new HealthPoints(basicHealth, lastShieldValue);
        HealthPoints.RestoreFullShield();
        
        // The bar stays hidden until CarSlowsFinished calls OnBusSlowsFinished.
        HealthBar.HiddenByPreparing = true;

        List<HealthPoints> firstBars = new List<HealthPoints>();
        firstBars.Add(this.HealthPoints);

        List<HealthPoints> secondBars = new List<HealthPoints>();

        partsForDamage = Bus.Presenter.GetWindowsForMakeDamage();
        if (partsForDamage != null)
        {
            HealthBar.ShowHealthWhenFull = true;
            foreach (CarPartBase part in partsForDamage)
            {
                secondBars.Add(part.HP);
            }
        }

        // Reversed, so the second bar row lists parts in the opposite order to the damage queue.
        secondBars.Reverse();

        HealthBar.Init(firstBars, secondBars, HealthPoints.ValueType.HP, HealthPoints.ValueType.HP, true, false);

        Bus.CarSlowsFinished += OnBusSlowsFinished;

        Type = UnitType.Base;

        GameController.Instance.UnitRegister.RegisterUnit(this);

        InitSounds();
        SoundManager.Instance.AddBattleAudioChecker(Bus.CarAudioSource, (paused) => !paused);

        BusInited();
    }

    private void OnBusSlowsFinished()
    {
        HealthBar.HiddenByPreparing = false;
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        PlayBarricadeAttackedSound();
        // Once this team has won, a hit only plays the sound.
        if (GameController.Instance.IsTeamWon(Team))
        {
            return false;
        }
        
        Transform targetObjTransform = options.TryGet(AttackOption.TransformPosition, (Transform) null);

        if (IsDead || dealer == null)
            return false;

        int newDamage = damage;
        // The text goes 20 units right of the hit transform, otherwise 20 units left of a non-boss
        // dealer, or 140 units right of the bus for a boss.
        Vector3 textSpawnPos;
        if (targetObjTransform != null)
        {
            textSpawnPos = targetObjTransform.position + new Vector3(20f, 0f, 0f);

            SpawnSparkOnHit(targetObjTransform.position);
        }
        else
        {
            BossBehaviour boss = dealer as BossBehaviour;
            textSpawnPos = boss == null
                ? dealer.XYZ + new Vector3(-20, 0f, 0f)
                : XYZ + new Vector3(140f, 0f, 0f);
        }

        base.Attacked(dealer, damage, dmgType, dmgDirX, options);

        if (Settings.Instance.LocalSave.IsImmortalBasesOn == false)
        {
            bool isPastShield = options.TryGet(AttackOption.DamagePastShield, false);
            HealthPoints.Subtract(newDamage, isPastShield);
        }
        
        // Runs after the subtraction so the shield lost to this hit reaches the parts.
        CheckDamageForShieldParts();

        SpawnDamageTextOnHit(textSpawnPos, newDamage);
        DoBlinkOnHit();

        Bus.ShakeCarcassOnHit();

        if (IsDead)
        {
            GameController.Instance.UnitRegister.UnregisterUnit(this);
            // Locked at once so the destroyed bus lets out no more units.
            Bus.Spawner.LockDoorNow();
            RaiseBaseDestroyed();

            StartCoroutine(CoDeathExplosion());

            return true;
        }

        return false;
    }

    /// <summary>
    /// Spreads the shield lost since the last call over the queued parts. For example, if shield
    /// drops from 50 to 30, 20 is lost. A front part with 15 HP takes 20 and, if it reports death,
    /// is detached, deleted from owned parts and dequeued. The next part, with 40 HP, takes the
    /// remaining 5, which drops the counter to -35 and ends the loop. A rise in shield only updates
    /// lastShieldValue and logs a warning.
    /// </summary>
    private void CheckDamageForShieldParts()
    {
        if (partsForDamage == null)
        {
            return;
        }

        int shield = HealthPoints.ShieldCurrent;
        if (lastShieldValue == shield)
        {
            return;
        }

        int dmgValue = lastShieldValue - shield;
        lastShieldValue = shield;
        if (dmgValue < 0)
        {
            Debug.LogWarning("Look bus shield healed, remove this warning, if bus can restore shield");
            return;
        }

        int dmgForParts = dmgValue;
        while (dmgForParts > 0 && partsForDamage != null)
        {
            var part = partsForDamage.Peek();
            int curHp = part.HP.Total;
            bool isDeath = part.Attacked(dmgForParts);
            if (isDeath)
            {
                part.OwnedPart.SetNoCar();
                CarPartsManager.Instance.DeleteUnequippedOwnedPart(part.OwnedPart.Id, 1);
                partsForDamage.Dequeue();
                if (partsForDamage.Count < 1)
                {
                    partsForDamage = null;
                }
            }

            dmgForParts -= curHp;
        }
    }


    /// <summary>
    /// Waits until the bus stops slowing, then detaches ExplosionOnDeath so it stays in place while
    /// the bus is set to MoveBack. It then fires four explosions 0.4 seconds of fixed time apart
    /// before raising ExplosionsFinished.
    /// </summary>
    private IEnumerator CoDeathExplosion()
    {
        if (Bus != null)
        {
            while (Bus.CarState == CommonCar.State.Slows)
            {
                yield return WaitFor.FixedUpdate;
            }
        }
        
        PlayBarricadeExplosionSound();
        
        float delay = 0.4f;

        explosionOnDeath.transform.parent = null;
        explosionOnDeath.SetActive(true);

        if (Bus != null)
        {
            Bus.CarState = CommonCar.State.MoveBack;
        }

        explosion1.AnimationEvent = () => { explosion1.gameObject.SetActive(false); };
        explosion1.gameObject.SetActive(true);

        float endTime = Time.fixedTime + delay;
        while (Time.fixedTime < endTime)
        {
            yield return WaitFor.FixedUpdate;
        }


        explosion2.AnimationEvent = () => { explosion2.gameObject.SetActive(false); };
        explosion2.gameObject.SetActive(true);

        endTime = Time.fixedTime + delay;
        while (Time.fixedTime < endTime)
        {
            yield return WaitFor.FixedUpdate;
        }


        explosion3.AnimationEvent = () => { explosion3.gameObject.SetActive(false); };
        explosion3.gameObject.SetActive(true);

        endTime = Time.fixedTime + delay;
        while (Time.fixedTime < endTime)
        {
            yield return WaitFor.FixedUpdate;
        }


        explosion4.AnimationEvent = () => { explosion4.gameObject.SetActive(false); };
        explosion4.gameObject.SetActive(true);

        endTime = Time.fixedTime + delay;
        while (Time.fixedTime < endTime)
        {
            yield return WaitFor.FixedUpdate;
        }

        ExplosionsFinished();
    }
    
    /// <summary>
    /// Stops spawning and locks the door; the coroutine sets the bus Moving only once
    /// DriverMoveFromBus has gone inactive.
    /// </summary>
    public void BeginVictoryMove()
    {
        Bus.Spawner.Stop();
        Bus.Spawner.LockDoorNow();
        
        StartCoroutine(CoWaitForBillAndMove());
    }
    
    private IEnumerator CoWaitForBillAndMove()
    {
        while (Bus.DriverMoveFromBus.gameObject.activeSelf)
        {
            yield return WaitFor.FixedUpdate;
        }

        Bus.CarState = CommonCar.State.Moving;
    }
}
