/*
 * Runs a truck unit that acts as a team's base: it has health, shows damage, drives forward on a
 * cooldown and plays an explosion sequence when destroyed. InitTruck must run after Awake, because
 * every method uses the controller that Awake fetches. InitTruck starts CoMain, which adds
 * fixed-step time while the car is Waiting and sets it Moving each time the cooldown passes.
 * Attacked ignores hits while dead, outside battle, or while the car slows or reverses, and
 * otherwise subtracts health. The hit that kills the truck unregisters it and starts CoExplosions,
 * which ends by raising ExplosionsFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BanditTruckBehaviour : CommonBaseBehaviour
{
    /// <summary>
    /// Starts with an empty handler, so it can be raised without a null check. It is raised once,
    /// after the third explosion's delay.
    /// </summary>
    public event Action ExplosionsFinished = () => { };

    private BanditTruckController Truck { get; set; }
    /// <summary>
    /// Seconds added up in fixed steps while the car is Waiting. InitTruck resets it to zero.
    /// </summary>
    private float AttackTimer { get; set; }

    public override CreatureTemplate.CreatureType CreatureType
    {
        get
        {
            return CreatureTemplate.CreatureType.z_base;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        Truck = GetComponent<BanditTruckController>();
    }

    public void InitTruck(UnitTeam team, int hp)
    {
        Init(team);
        Width = 246;
        Depth = 10;
        HealthPoints = new HealthPoints(hp);
        // HealthPoints is built on the line above so the bar binds to the new object and not to an
        // older one.
        HealthBar.Init(HealthPoints, true);
        Type = UnitType.Base;
        GameController.Instance.UnitRegister.RegisterUnit(this);
        InitSounds();
        SoundManager.Instance.AddBattleAudioChecker(Truck.CarAudioSource, (paused) => !paused);

        AttackTimer = 0;
        Truck.CreateBanditBill();

        Truck.ListenHpChange();

        StartCoroutine(CoMain());
    }
    IEnumerator CoMain()
    {
        while(!IsDead)
        {
            // The timer only advances while the car waits during a running battle. In any other
            // state it holds its value.
            if(Truck.CarState == CommonCar.State.Waiting && GameController.Instance.BattleState == GameController.BattleStateEnum.InProgress)
            {
                AttackTimer += Time.fixedDeltaTime;
                var attackCooldown = BattleParams.Instance.BanditTruckAttackCooldown;
                if (AttackTimer > attackCooldown)
                {
                    // Subtracting the cooldown keeps the overshoot. With a cooldown of 5 and a
                    // timer of 5.02, the next wait starts from 0.02.
                    AttackTimer -= attackCooldown;
                    Truck.CarState = CommonCar.State.Moving;
                }
            }

            yield return WaitFor.FixedUpdate;
        }
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        // The sound plays before the guards below, so hits that are rejected are still heard.
        PlayBarricadeAttackedSound();
        if (IsDead)
        {
            return false;
        }

        if (GameController.Instance.BattleState != GameController.BattleStateEnum.InProgress)
        {
            return false;
        }

        if(Truck.CarState == CommonCar.State.Slows || Truck.CarState == CommonCar.State.MoveBack)
        {
            return false;
        }

        Transform transform = options.TryGet<Transform>(AttackOption.TransformPosition);
        if (transform != null)
        {
            SpawnSparkOnHit(transform.position);
        }

        base.Attacked(dealer, damage, dmgType, dmgDirX, options);

        // The damage text is placed at the hit transform if there is one, then at the dealer's
        // position, and otherwise at the truck itself.
        Vector3 worldPos = Vector3.zero;

        if (transform != null)
        {
            worldPos = transform.position;
        }
        else if (dealer != null)
        {
            worldPos = dealer.XYZ;
        }
        else
        {
            worldPos = this.transform.position;
        }
        HealthPoints.Subtract(damage, options.TryGet<bool>(AttackOption.DamagePastShield));
        DoBlinkOnHit();
        SpawnDamageTextOnHit(worldPos + new Vector3(20f, 0f), damage);
        Truck.ShakeCarcassOnHit();

        // The method returns true only for the hit that kills the truck. Hits that deal damage
        // without killing it return false.
        if (IsDead)
        {
            // The truck is unregistered before the explosions start, so it stops being listed as a
            // unit while the sequence plays.
            GameController.Instance.UnitRegister.UnregisterUnit(this);
            RaiseBaseDestroyed();
            StartCoroutine(CoExplosions());
            return true;
        }
        return false;
    }
    IEnumerator CoExplosions()
    {
        if (Truck != null)
        {
            // The sequence waits until the car has stopped slowing before the first explosion.
            while (Truck.CarState == CommonCar.State.Slows)
            {
                yield return WaitFor.FixedUpdate;
            }
        }

        const float delay = 0.3f;
        float endTime = 0;

        MakeExplosion(-70, 15);
        endTime = Time.fixedTime + delay;
        while (Time.fixedTime < endTime)
        {
            yield return WaitFor.FixedUpdate;
        }
        // After the first explosion the bill stops engaging and the truck reverses. The two
        // remaining explosions follow 0.3 s apart.
        Truck.BanditBill.SetShouldEngage(false);
        Truck.CarState = CommonCar.State.MoveBack;

        MakeExplosion(0, 10);
        endTime = Time.fixedTime + delay;
        while (Time.fixedTime < endTime)
        {
            yield return WaitFor.FixedUpdate;
        }
        MakeExplosion(-35, 12);
        endTime = Time.fixedTime + delay;
        while (Time.fixedTime < endTime)
        {
            yield return WaitFor.FixedUpdate;
        }
        ExplosionsFinished();
    }
    void MakeExplosion(float x, float y)
    {
        PlayBarricadeExplosionSound();
        AnimatedBattleFx explosion = Instantiate(Truck.ExplosionPrefab);
        explosion.transform.SetParent(GameController.Instance.EffectsParent, false);
        explosion.transform.position = Truck.CarcassSprite.transform.position + new Vector3(x, y, -0.01f);
    }
}
