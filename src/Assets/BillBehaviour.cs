/*
 * Drives a ranged unit that stays hidden inside a bus and pops out through its top door to shoot.
 * CoStates runs a state loop: it finds the coroutine for animState in stateDefinitions, runs it to
 * its end, then moves to whatever nextState that coroutine set, so each state has to set nextState
 * before it finishes. From Hidden the unit appears in minigun, grenade or default mode, chosen by
 * flags that OnSpecialActivated sets, and each mode ends by hiding and going back to Hidden. Taps
 * from DoManualShoot sit in a single slot that a manual firing state consumes and that
 * CoExpireUserCommands clears if nothing uses it. InitBill has to run first, because it wires up
 * the bus, the events and the state table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BillBehaviour : HumanRangeBehaviour
{
    /// <summary>
    /// State ids for the loop in CoStates. None is the default value of nextState and is rejected
    /// there, and Finish ends the loop. Each mode has its own appear, act and hide states.
    /// </summary>
    private enum AnimState
    {
        None,

        Hidden,

        AppearingDefault,
        IdleAndFireDefault,
        IdleAndFireAuto,
        HidingDefault,

        AppearingMinigun,
        FireMinigun,
        HidingMinigun,

        AppearingGrenade,
        ThrowGrenade,
        HidingGrenade,

        Finish,
    }

    private enum AttackType
    {
        AutoAttack,
        Minigun,
        Manual
    }

    /// <summary>
    /// One pending tap, stamped with the Update and FixedUpdate counters at creation so that
    /// CoExpireUserCommands can tell how old it is.
    /// </summary>
    private struct UserCommand
    {
        public UserCommand(CommandEnum cmd, int tick, int fixedTick, Vector2 worldXZ)
        {
            Command = cmd;
            Tick = tick;
            FixedTick = fixedTick;
            WorldXZ = worldXZ;
        }

        public enum CommandEnum
        {
            None = 0,
            TapShoot
        }

        public CommandEnum Command { get; private set; }
        public int Tick { get; private set; }
        public int FixedTick { get; private set; }
        public Vector2 WorldXZ { get; private set; }

        /// <summary>
        /// Default struct value, so Command is None (0); this value marks the command slot as
        /// empty.
        /// </summary>
        public static readonly UserCommand Empty = new UserCommand();
    }

    /// <summary>
    /// Set to true on a manual or auto shot; the setter is private and the code here never sets it
    /// back to false.
    /// </summary>
    public bool DidFire { get; private set; }

    /// <summary>
    /// The base fire clip for this unit is the minigun clip, and UpdateState_FireMinigun plays it
    /// through this property.
    /// </summary>
    protected override int ClipFire { get { return clipFireMinigun; } }

    /// <summary>
    /// Seconds that IdleAndFireAuto waits with no target before it hides; the timer restarts after
    /// each finished auto shot.
    /// </summary>
    private const float AwaitingTime = 3f;
    private const float MinigunMissAreaX = 100f;

    /// <summary>
    /// Single slot: a new tap overwrites one that has not been consumed yet.
    /// </summary>
    private UserCommand currentUserCommand = UserCommand.Empty;

    private SpriteRenderer billSprite;

    private WaterManager resourceManager;

    private FxBusDamage minigunFx;
    private DriverMoveFromBus driver;

    private BattleBus bus;

    private AnimState animState = AnimState.Hidden;
    private AnimState nextState;

    private int clipAppearDefault;
    private int clipAppearMinigun;
    private int clipAppearGrenade;
    private int clipDisappearDefault;
    private int clipDisappearMinigun;
    private int clipDisappearGrenade;
    private int clipFireManual;
    private int clipFireAuto;
    private int clipFireMinigun;
    private int clipThrowGrenade;

    /// <summary>
    /// Frame counters advanced by Update and FixedUpdate; they are used only to stamp and expire
    /// user commands.
    /// </summary>
    private int tick;
    private int fixedTick;

    private bool isBattleEnded;
    /// <summary>
    /// Request flags set by OnSpecialActivated and cleared when the minigun or grenade state
    /// starts; the active states poll them so they can stop early.
    /// </summary>
    private bool isMinigunRequested;
    private bool isGrenadeRequested;

    /// <summary>
    /// Battle point of the latest grenade special. FlyingGrenade reads it 0.5 s after the throw, so
    /// a new request in that window moves the spawn point.
    /// </summary>
    private Vector3 grenadePosition = Vector3.zero;

    private List<StateDefinition> stateDefinitions;

    /// <summary>
    /// Places a hit effect on the line from the shooter through the target, pushed past the target.
    /// alpha is half of (target height plus a random 41..48) divided by shooter height, and
    /// GetCoord returns target + alpha*(target-shooter)/(1-alpha). Example: shooter y 100, target y
    /// 0 and a roll of 44 give alpha 0.22; with shooter x 0 and target x 100, x = (0-100)/(0.22-1)
    /// ≈ 128.2. The y value comes from z through ApplySpriteOffsetY, not from the line.
    /// </summary>
    private static void SpawnBulletHit(Vector3 shooterPos, Vector3 targetPos)
    {
        var alpha = 0.5f * (targetPos.y + UnityEngine.Random.Range(41, 49)) / shooterPos.y;
        var x = GetCoord(shooterPos.x, targetPos.x, alpha);
        var z = GetCoord(shooterPos.z, targetPos.z, alpha);
        var y = ApplySpriteOffsetY.Get(z);
        var position = new Vector3(x, y, z);
        GameObject.Instantiate(GameController.Instance.BattleEffects.FxBulletHit, position, Quaternion.identity);
    }

    private static float GetCoord(float shooterCoord, float targetCoord, float alpha)
    {
        return (shooterCoord * alpha - targetCoord) / (alpha - 1);
    }

    /// <summary>
    /// Call this once before the unit acts. CreateStateDefinitions runs before InitHuman because
    /// CoStates searches that table. The events subscribed here are removed again in OnDestroy.
    /// </summary>
    public void InitBill(UnitTeam team, CreatureTemplate.CreatureType humanType, BattleUnit battleUnit,
        BattleBus bus, WaterManager waterManager)
    {
        this.bus = bus;
        minigunFx = bus.MinigunFx;
        driver = bus.DriverMoveFromBus;

        resourceManager = waterManager;

        GameController.Instance.BattleEnded += OnBattleEnded;

        SoundManager.Instance.AddBattleAudioChecker(battleUnit.AudioSource, CheckAudioSourcePause);

        CreateStateDefinitions();
        Spawner.SpawnInfo info = new Spawner.SpawnInfo
        {
            Team = team,
            RealType = humanType,
            BattleUnit = battleUnit,
            SpawnLookDirectionX = 1
        };

        InitHuman(info);

        billSprite = BattleUnit.Animator.GetComponent<SpriteRenderer>();
        GameController.Instance.UnitRegister.UnregisterUnit(this);

        XRayManager.Instance.SpecialActivated += OnSpecialActivated;

        // Runs for the life of the object and clears taps that no state has consumed.
        StartCoroutine(CoExpireUserCommands());
    }

    /// <summary>
    /// Adds the appear, hide, fire and throw clips for this unit on top of the base lookup;
    /// clipFireAuto is read from the default fire hash.
    /// </summary>
    protected override void InitAnimationClips()
    {
        base.InitAnimationClips();

        clipAppearDefault = BattleUnit.GetClip(ClipData.HashAppearDefault);
        clipAppearMinigun = BattleUnit.GetClip(ClipData.HashAppearMinigun);
        clipAppearGrenade = BattleUnit.GetClip(ClipData.HashAppearGrenade);
        clipDisappearDefault = BattleUnit.GetClip(ClipData.HashDisappearDefault);
        clipDisappearMinigun = BattleUnit.GetClip(ClipData.HashDisappearMinigun);
        clipDisappearGrenade = BattleUnit.GetClip(ClipData.HashDisappearGrenade);
        clipFireManual = BattleUnit.GetClip(ClipData.HashFireManual);
        clipFireAuto = BattleUnit.GetClip(ClipData.HashFireDefault);
        clipFireMinigun = BattleUnit.GetClip(ClipData.HashFireMinigun);
        clipThrowGrenade = BattleUnit.GetClip(ClipData.HashThrowGrenade);
    }

    /// <summary>
    /// Maps each state id to its coroutine. CoStates finds states by id, so a state needs an entry
    /// here before anything can set it as nextState.
    /// </summary>
    private void CreateStateDefinitions()
    {
        stateDefinitions = new List<StateDefinition>
        {
            new StateDefinition((int)AnimState.Hidden, UpdateState_Hidden),
            
            new StateDefinition((int)AnimState.AppearingDefault, UpdateState_AppearingDefault),
            new StateDefinition((int)AnimState.IdleAndFireAuto, UpdateState_IdleAndFireAuto),
            new StateDefinition((int)AnimState.HidingDefault, UpdateState_HidingDefault),

            new StateDefinition((int)AnimState.AppearingMinigun, UpdateState_AppearingMinigun),
            new StateDefinition((int)AnimState.FireMinigun, UpdateState_FireMinigun),
            new StateDefinition((int)AnimState.HidingMinigun, UpdateState_HidingMinigun),

            new StateDefinition((int)AnimState.ThrowGrenade, UpdateState_ThrowGrenade),
            new StateDefinition((int)AnimState.AppearingGrenade, UpdateState_AppearingGrenade),
            new StateDefinition((int)AnimState.HidingGrenade, UpdateState_HidingGrenade),
        };
    }

    /// <summary>
    /// Always starts at Hidden. nextState is not cleared between states, so it keeps its previous
    /// value unless the state sets a new one; only the very first state can leave it as None.
    /// </summary>
    protected override IEnumerator CoStates()
    {
        animState = AnimState.Hidden;

        while (true)
        {
            var state = stateDefinitions.Find(d => d.State == (int)animState);

            var coState = state.Coroutine.Invoke();
            yield return coState;

            if (nextState == AnimState.None)
            {
                throw new Exception("nextState is None");
            }

            if (nextState == AnimState.Finish)
            {
                yield break;
            }

            OnStateChange(animState, nextState);

            animState = nextState;
        }
    }

    private void OnStateChange(AnimState oldState, AnimState newState)
    {

    }

    /// <summary>
    /// Clears the grenade request on entry and plays the throw to its end. It then launches the
    /// grenade as a separate coroutine, so hiding starts without waiting for the 0.5 s delay.
    /// </summary>
    private IEnumerator UpdateState_ThrowGrenade()
    {
        isGrenadeRequested = false;

        BattleUnit.PlayClip(clipThrowGrenade);
        do
        {
            yield return WaitFor.FixedUpdate;
        } while (BattleUnit.IsClipEnded == false);

        StartCoroutine(FlyingGrenade());

        nextState = AnimState.HidingGrenade;
        XRayManager.Instance.DeactivateSpecial();
    }

    /// <summary>
    /// Waits half a second of fixed time, then spawns the grenade prefab offset by -150 in x and
    /// +74 in z from the chosen point, moving toward +x.
    /// </summary>
    private IEnumerator FlyingGrenade()
    {
        var fixTime = Time.fixedTime;
        while (Time.fixedTime - fixTime < 0.5f)
        {
            yield return new WaitForFixedUpdate();
        }

        var grenade = Instantiate(GameController.Instance.RageEventGrenadePrefab);
        grenade.MoveDirX = 1;
        grenade.transform.position = grenadePosition + new Vector3(-150, 0, 74);
    }

    /// <summary>
    /// Polls once per fixed step. After the battle ends it waits forever and never leaves Hidden.
    /// While the driver object is active nothing else is checked. Priority is minigun, then
    /// grenade, then any distant target that is not a base.
    /// </summary>
    private IEnumerator UpdateState_Hidden()
    {
        while (true)
        {
            if (isBattleEnded)
            {
                yield return WaitFor.Ever();
            }

            if (driver.gameObject.activeInHierarchy)
            {
                yield return WaitFor.FixedUpdate;
                continue;
            }

            if (isMinigunRequested)
            {
                nextState = AnimState.AppearingMinigun;
                break;
            }

            if (isGrenadeRequested)
            {
                nextState = AnimState.AppearingGrenade;
                break;
            }

            var distTarget = GetDistantTarget();
            if (distTarget != null)
            {
                nextState = AnimState.AppearingDefault;
                break;
            }

            yield return WaitFor.FixedUpdate;
        }
    }

    private IEnumerator UpdateState_AppearingDefault()
    {
        yield return DoAppear();
        nextState = AnimState.IdleAndFireAuto;
    }

    /// <summary>
    /// Manual mode. Each fixed step it takes the pending tap and clears it, so one tap fires once.
    /// It stops on any special request, on battle end, or when rage drops below this unit's rage
    /// cost, and then hides.
    /// </summary>
    private IEnumerator UpdateState_IdleAndFireDefault()
    {
        BattleUnit.PlayClip(ClipIdle);

        while (true)
        {
            if (isMinigunRequested || isBattleEnded || isGrenadeRequested)
            {
                break;
            }

            if (!HasResourcesForManualShoot())
            {
                break;
            }

            var command = currentUserCommand;
            currentUserCommand = UserCommand.Empty;

            if (command.Command != UserCommand.CommandEnum.TapShoot)
            {
                yield return WaitFor.FixedUpdate;
                continue;
            }

            // Looks for a non-base target near the tapped x,z. If none is found the shot is a miss
            // that only spawns a hit effect at that point.
            var distTarget = Targeter.FindTargetForManualBillShoot((b) => b.Type != UnitType.Base, command.WorldXZ);
            if (distTarget == null)
            {
                yield return FireManualMiss(command.WorldXZ);
            }
            else
            {
                yield return FireManual(distTarget);
            }

            BattleUnit.PlayClip(ClipIdle);
        }

        nextState = AnimState.HidingDefault;
    }

    /// <summary>
    /// Auto mode. It shoots the best distant non-base target while that target is in range, and
    /// hides after AwaitingTime (3 s) with no target at all. The timer is only checked when there
    /// is no target, so it counts from entry or from the last finished shot.
    /// </summary>
    private IEnumerator UpdateState_IdleAndFireAuto()
    {
        BattleUnit.PlayClip(ClipIdle);

        var startTime = Time.fixedTime;

        while (true)
        {
            if (isMinigunRequested || isBattleEnded || isGrenadeRequested)
            {
                break;
            }

            var distTarget = GetDistantTarget();
            if (distTarget == null)
            {
                if (Time.fixedTime - startTime >= AwaitingTime)
                {
                    break;
                }

                BattleUnit.PlayClipIfNotPlaying(ClipIdle);
                yield return WaitFor.FixedUpdate;
                continue;
            }

            SetTarget(distTarget);
            if (ShootingUtils.IsTargetInShootRangeRadius(distTarget))
            {
                // The pre-attack wait is stepped by hand so that a minigun request or the battle
                // ending can cut it short; a grenade request is checked right after it.
                var fireToIdle = CoBeforeMeleeAttack(ClipIdle);
                while (isMinigunRequested == false && isBattleEnded == false && fireToIdle.MoveNext())
                {
                    yield return fireToIdle.Current;
                }

                // continue goes back to the top of the loop, which either exits on a request or
                // picks a new target.
                if (Target.IsDead || isMinigunRequested || isBattleEnded || isGrenadeRequested)
                {
                    continue;
                }

                var clip = clipFireAuto;
                // OnAutoShootTriggered runs on the clip's event, and its delegate is cleared once
                // the clip has ended.
                BattleUnit.PlayClip(clip, OnAutoShootTriggered);
                do
                {
                    yield return WaitFor.FixedUpdate;
                } while (BattleUnit.IsClipEnded == false);

                BattleUnit.ClearEventDelegate(clip);

                startTime = Time.fixedTime;
            }
            else
            {
                BattleUnit.PlayClipIfNotPlaying(ClipIdle);
                yield return WaitFor.FixedUpdate;
            }
        }

        nextState = AnimState.HidingDefault;
    }

    private IEnumerator UpdateState_AppearingGrenade()
    {
        yield return DoAppear();
        nextState = AnimState.ThrowGrenade;
    }

    private IEnumerator UpdateState_HidingGrenade()
    {
        yield return CoHiding();
    }

    private IEnumerator UpdateState_HidingDefault()
    {
        yield return CoHiding();
    }

    private IEnumerator UpdateState_AppearingMinigun()
    {
        yield return DoAppear();
        nextState = AnimState.FireMinigun;
    }

    /// <summary>
    /// If the battle has already ended, go straight to hiding. Otherwise clear the request flag and
    /// play the minigun clip for the special's ActionTime while its events fire the shots.
    /// </summary>
    private IEnumerator UpdateState_FireMinigun()
    {
        if (isBattleEnded)
        {
            nextState = AnimState.HidingMinigun;
            yield break;
        }

        isMinigunRequested = false;

        var currentSpecialAwaitingTime = 0f;
        float progress = 0f;
        var clip = ClipFire;

        var minigunShots = 0;

        var specialInfo = XRayManager.Instance.Specials[XRayManager.SpecialsType.Minigun];

        // Runs on each fire event of the clip. The effect spawns on shots 0, 3, 6 and so on,
        // because the count is checked before it is incremented. A random target takes the
        // special's damage; with no target a fake miss is drawn instead.
        BattleUnit.AnimationEventDelegate onEvent = () =>
        {
            Fire(false, false);

            SoundManager.Instance.TryPlayOn<SoundsBattle>(
               sounds => sounds.PlayMinigun(BattleUnit.AudioSource)
            );

            if (minigunShots % 3 == 0)
            {
                minigunFx.Spawn();
            }

            ++minigunShots;

            GameController.Instance.CameraController.ShakeOnBulletShot();

            var distTarget = Targeter.GetRandomTargetForLeftTeamBillMinigun();
            if (distTarget != null)
            {
                Attack(AttackType.Minigun, distTarget, specialInfo.Damage);
            }
            else
            {
                FakeMinigunMissedShot();
            }
        };
        BattleUnit.PlayClip(clip, onEvent);
        // Rage drains in a straight line to zero. With ActionTime 5 and MaxValue 100, after 2 s
        // progress is 0.6 and rage is 60. Time is added before the first yield, so the first value
        // is already below the maximum.
        do
        {
            currentSpecialAwaitingTime += Time.fixedDeltaTime;
            progress = 1f - (currentSpecialAwaitingTime/specialInfo.ActionTime);
            resourceManager.Rage.Resource = (int) (resourceManager.Rage.MaxValue*progress);

            yield return WaitFor.FixedUpdate;
        } while (currentSpecialAwaitingTime < specialInfo.ActionTime);
        // Stops the shots, stops the minigun sound if it is still playing, and ends the special
        // before hiding.
        BattleUnit.ClearEventDelegate(clip);

		if(BattleUnit.AudioSource.isPlaying)
			BattleUnit.AudioSource.Stop();
        XRayManager.Instance.DeactivateSpecial();

        nextState = AnimState.HidingMinigun;
    }

    private IEnumerator UpdateState_HidingMinigun()
    {
        yield return CoHiding();
    }

    /// <summary>
    /// Best ranged target, ignoring bases; Hidden also uses it to decide whether to appear.
    /// </summary>
    private ICommonBehaviour GetDistantTarget()
    {
        return Targeter.FindBestDistTargetForHumanAttacker((b) => b.Type != UnitType.Base);
    }

    private IEnumerator CoHiding()
    {
        yield return DoDisappear();
        nextState = AnimState.Hidden;
    }

    /// <summary>
    /// During FireMinigun this returns the inverse of the pause flag; in every other state it
    /// returns true.
    /// </summary>
    private bool CheckAudioSourcePause(bool gamePaused)
    {
        return (animState == AnimState.FireMinigun)
             ? !gamePaused
             : true;
    }

    /// <summary>
    /// Compares rage with the rage part of this unit type's cost, which is the same cost
    /// FireManualCommon spends on each shot.
    /// </summary>
    private bool HasResourcesForManualShoot()
    {
        return resourceManager.Rage.Resource >= UnitsManager.Instance.GetUnitCost(CreatureTemplate.CreatureType.h_bill).Rage;
    }

    private void FixedUpdate()
    {
        ++fixedTick;
    }

    private void Update()
    {
        ++tick;
    }

    /// <summary>
    /// Checked every frame. A tap is dropped once at least 2 Update frames and 2 fixed steps have
    /// both passed. Example: a tap made at tick 10 and fixedTick 5 stays until tick is at least 12
    /// and fixedTick at least 7.
    /// </summary>
    private IEnumerator CoExpireUserCommands()
    {
        while (true)
        {
            if (currentUserCommand.Command != UserCommand.CommandEnum.None)
            {
                if (tick >= currentUserCommand.Tick + 2 && fixedTick >= currentUserCommand.FixedTick + 2)
                {
                    currentUserCommand = UserCommand.Empty;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Ignored after the battle ends. Stores only the x and z of the point, overwrites any tap
    /// still pending, and marks the point with a debug cross.
    /// </summary>
    public void DoManualShoot(Vector3 battlePoint)
    {
        if (isBattleEnded)
        {
            return;
        }

        currentUserCommand = new UserCommand(UserCommand.CommandEnum.TapShoot, tick, fixedTick, new Vector2(battlePoint.x, battlePoint.z));
        BattleDebugEffects.Instance.SpawnDebugCross(battlePoint, GameController.Instance.EffectsParent, Color.white, true);
    }

    private IEnumerator DoAppear()
    {
        yield return DoAppearActionInternal(true);
    }

    private IEnumerator DoDisappear()
    {
        yield return DoAppearActionInternal(false);
    }

    /// <summary>
    /// Appearing opens the top door, shows the sprite, then plays the appear clip; disappearing
    /// does the same steps in reverse order. The clip is chosen from animState, so any state other
    /// than the minigun or grenade ones gets the default clip.
    /// </summary>
    private IEnumerator DoAppearActionInternal(bool isAppear)
    {
        if (isAppear == true)
        {
            bus.Presenter.Skin.DoorTop.gameObject.SetActive(isAppear);
            yield return CoPlayDoors(isAppear);
            billSprite.enabled = true;
        }

        int clip;
        if (isAppear)
        {
            if (animState == AnimState.AppearingMinigun)
            {
                clip = clipAppearMinigun;
            }
            else if (animState == AnimState.AppearingGrenade)
            {
                clip = clipAppearGrenade;
            }
            else
            {
                clip = clipAppearDefault;
            }
        }
        else
        {
            if (animState == AnimState.HidingMinigun)
            {
                clip = clipDisappearMinigun;
            }
            else if (animState == AnimState.HidingGrenade)
            {
                clip = clipDisappearGrenade;
            }
            else
            {
                clip = clipDisappearDefault;
            }
        }

        yield return CoPlayClipOnce(clip, null);

        if (isAppear == false)
        {
            billSprite.enabled = false;
            yield return CoPlayDoors(isAppear);
            bus.Presenter.Skin.DoorTop.gameObject.SetActive(isAppear);
        }
    }

    /// <summary>
    /// Spends rage and deals bus-level damage right away, then plays the fire clip. The wait ends
    /// early when a new tap arrives, so fast taps are not held back by the animation.
    /// </summary>
    private IEnumerator FireManual(ICommonBehaviour distTarget)
    {
        FireManualCommon();
        Attack(AttackType.Manual, distTarget, BusManager.Instance.GetFeatureValue(BusManager.Feature.Damage, BusManager.FeatureSource.BusLevel, BusManager.FeatureLevel.Current));
        BattleUnit.PlayClip(clipFireManual);
        do
        {
            yield return WaitFor.FixedUpdate;
        } while (BattleUnit.IsClipEnded == false
            && currentUserCommand.Command != UserCommand.CommandEnum.TapShoot);
    }

    private IEnumerator FireManualMiss(Vector2 worldXZ)
    {
        FireManualCommon();
        SpawnBulletHit(XYZ, new Vector3(worldXZ.x, 0, worldXZ.y));
        BattleUnit.PlayClip(clipFireManual);
        do
        {
            yield return WaitFor.FixedUpdate;
        } while (BattleUnit.IsClipEnded == false
            && currentUserCommand.Command != UserCommand.CommandEnum.TapShoot);
    }

    /// <summary>
    /// Shared by hits and misses, so a miss costs the same rage as a hit.
    /// </summary>
    private void FireManualCommon()
    {
        DidFire = true;
        resourceManager.SpendResources(UnitsManager.Instance.GetUnitCost(CreatureTemplate.CreatureType.h_bill));
        Fire(false, true);
    }

    /// <summary>
    /// The target may have died during the wind-up. The shot still plays, but damage goes only to a
    /// live target.
    /// </summary>
    private void OnAutoShootTriggered()
    {
        DidFire = true;
        Fire(false, true);
        if (Target.IsDead == false)
        {
            DoAttack(AttackType.AutoAttack, BusManager.Instance.GetFeatureValue(BusManager.Feature.Damage, BusManager.FeatureSource.BusLevel, BusManager.FeatureLevel.Current));
        }
    }

    /// <summary>
    /// Sets the target only for DoAttack, which works on Target, and clears it again right after.
    /// </summary>
    private void Attack(AttackType attackType, ICommonBehaviour distTarget, int weaponDamage)
    {
        SetTarget(distTarget);
        DoAttack(attackType, weaponDamage);
        ClearTarget();
    }

    /// <summary>
    /// Spawns the hit effect and applies ranged damage in the targeter's move direction. If the hit
    /// kills a zombie, it posts one point of UseXRay progress.
    /// </summary>
    private void DoAttack(AttackType attackType, int weaponDamage)
    {
        var dirX = Targeter.MoveDirectionX;
        SpawnBulletHit(XYZ, Target.XYZ);
        bool isKilled = AttackManager.DoAttack(this, Target, weaponDamage, DamageType.Range, dirX, null);
        if(isKilled && UnitsManager.IsZombie(Target.CreatureType))
        {
            AchievementService.Instance.Post(Achievement.UseXRay, 1);
        }
    }

    /// <summary>
    /// Draws a hit effect at a random x in a 300-unit band that ends at the barricade x, and a
    /// random z between 0 and 92.
    /// </summary>
    private void FakeMinigunMissedShot()
    {
        var missedXLeft = GameController.BarricadePosition.x;
        var missedXRigth = GameController.BarricadePosition.x - 300f;
        var missedX = UnityEngine.Random.Range(missedXRigth, missedXLeft);

        var missedZ = UnityEngine.Random.Range(0f, 92f);
        var fxBullet = GameObject.Instantiate(GameController.Instance.BattleEffects.FxBulletHit);
        fxBullet.transform.position = new Vector3(missedX, ApplySpriteOffsetY.Get(missedZ), missedZ);
    }

    #region HumanBehaviour overrides

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        // special units cannot be attacked
        return false;
    }

    protected override void OnMoralDebuffApplied(bool debuffApplied)
    {
        // no need to do anything here
    }

    #endregion

    /// <summary>
    /// Starts the door's open or close arrow animation and waits in fixed steps until it ends.
    /// </summary>
    private IEnumerator CoPlayDoors(bool isOpen)
    {
        bus.Presenter.Skin.SetDoorTopAnimation(isOpen ? BusSkin.DoorTopAnimation.ArrowOpen
                                               : BusSkin.DoorTopAnimation.ArrowClose);
        bus.Presenter.Skin.DoorTop.Playing = true;
        do
        {
            yield return WaitFor.FixedUpdate;
        } while (bus.Presenter.Skin.DoorTop.Ended == false);
    }

    private void OnBattleEnded()
    {
        isBattleEnded = true;
    }

    /// <summary>
    /// Minigun only sets a flag, and its rage drains later during FireMinigun. Grenade takes the
    /// configured rage cost at once and stores the point. Other special types are ignored.
    /// </summary>
    private void OnSpecialActivated(XRayManager.SpecialsType specialType, Vector3 battlePoint)
    {
        switch (specialType)
        {
            case XRayManager.SpecialsType.Minigun:
                isMinigunRequested = true;
                break;

            case XRayManager.SpecialsType.Grenade:
                resourceManager.Rage.Resource -= WeeklyEventManager.Config.Rage.GrenadeCost;
                isGrenadeRequested = true;
                grenadePosition = battlePoint;
                break;
        }
    }

    /// <summary>
    /// Removes the subscriptions made in InitBill. GameController may already be gone at this
    /// point, so it is null-checked.
    /// </summary>
    private void OnDestroy()
    {
        XRayManager.Instance.SpecialActivated -= OnSpecialActivated;
        if(GameController.Instance != null)
        {
            GameController.Instance.BattleEnded -= OnBattleEnded;
        }
    }

    protected override void OnDrawGizmos()
    {
    }
}
