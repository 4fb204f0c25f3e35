/*
 * Sets up a melee zombie from spawn data and then drives it with a single coroutine loop.
 * InitMeleeZombie builds the creature stats, caches the animation clip ids, wires the targeter and
 * mover, and registers the unit. It then starts CoMain unless DenyStartMainCoroutineOnInit is set.
 * CoMain first runs CoBeforeMainLoop, which plays the resurrect clip when ResurrectFrom is set.
 * After that it repeatedly picks one action (idle while frozen, attack a melee target, walk, or
 * rest) and runs it to completion before choosing again. Attacked applies incoming damage and ends
 * in Die, which plays the death clip; virtual hooks let subclasses replace the individual steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// A melee unit that walks the road towards the enemy base, rests now and then, and hits what comes into its melee zone:
// zombies, and the base of the special zombies in src/.
public class ZombieBehaviour : CommonUnitBehaviour
{
    /// <summary>
    /// Static counter shared by every zombie, used only as a name suffix: a zombie of type X
    /// spawned after two earlier zombies is named X_2.
    /// </summary>
    private static int nameGenerator = 0;

    /// <summary>
    /// Cached at init and played only by CoBeforeMainLoop, when ResurrectFrom is set.
    /// </summary>
    private int clipResurrect;

    protected int ClipMove { get; set; }

    protected int ClipDeath { get; set; }

    public bool FromStartWave { get; private set; }

    public bool FromFinalWave { get; private set; }

    public bool InitedInBusZone { get; private set; }

    public override void SpawnerInitialization(Spawner.SpawnInfo info)
    {
        base.SpawnerInitialization(info);
        InitMeleeZombie(info.Team, info.RealType, info.BattleUnit, info.SpawnLookDirectionX, info.ResurrectFrom,
            info.FromStartWave, info.FromFinalWave);
    }

    public void InitMeleeZombie(UnitTeam team, CreatureTemplate.CreatureType zombieType, BattleUnit battleUnit,
        int spawnLookDirectionX, CreatureTemplate.CreatureType resurrectFrom, bool fromStartWave, bool fromFinalWave)
    {
        Init(team);
        // The post-increment gives each new zombie the next number, so GameObject names stay
        // distinct.
        name = $"{zombieType}_{nameGenerator++}";

        SpawnLookDirectionX = spawnLookDirectionX;
        ResurrectFrom = resurrectFrom;
        BattleUnit = battleUnit;
        FromStartWave = fromStartWave;
        FromFinalWave = fromFinalWave;
        // A VisualType that is already set is kept; the real type is used only when none was set.
        if (VisualType == CreatureTemplate.CreatureType.None)
        {
            VisualType = zombieType;
        }

        Creature = new CreatureInstance(UnitsManager.Instance.GetCreature(zombieType), new UnitUpgradeManager.BonusBattle(), ResurrectCounter > 0);
        BattleUnit.TrackSpeed(Creature.Speed);

        // Clip ids are looked up once here, and the coroutines below play them by id.
        clipResurrect = BattleUnit.GetClip(ClipData.HashSpawn);
        ClipIdle = BattleUnit.GetClip(ClipData.HashIdle);
        ClipMove = BattleUnit.GetClip(ClipData.HashMove);
        ClipDeath = BattleUnit.GetClip(ClipData.HashDeath);

        Type = UnitType.Zombie;
        Randomizer = UnitRandomizer.Create(this);

        CreateHealthBar();
        InitAnimationClips();

        // Neutral units face their spawn look direction, while team units face the direction
        // Spawner gives for their team.
        int dirX = team == UnitTeam.Neutral ? spawnLookDirectionX : Spawner.TeamToDir(team);
        CreatureTemplate.ApplyAnimOffsetY(zombieType, BattleUnit.Animator.transform);

        // The targeter is initialised before UnitMover because the mover receives it.
        Targeter.Init(dirX, this, GetTargets(), false, Creature.Template.AoeRadius, Creature.Template.AoeHalfRadiusZ);
        UnitMover.Init(this, Targeter, null);

        BattleBus bus = GameController.Instance.LeftTeam.BattleBus;
        // This is false for the left team, and also when the left team has no bus.
        InitedInBusZone = team != UnitTeam.Left && bus != null && bus.IsInsideBus(XZ.x, XZ.y);

        GameController.Instance.UnitRegister.RegisterUnit(this);
        BattleUnit.PlayClip(ClipMove);

        // This applies only if a sandstorm is active at spawn time. The slowdown check then runs
        // at once and again every time the targeter sets a move direction.
        if (SandEffect.Active)
        {
            Targeter.MoveDirectionSetEvent += CheckSlowdownBySandstorm;
            CheckSlowdownBySandstorm();
        }

        // Runs after all of the setup above, so overrides can rely on the targeter, mover, clips
        // and registration being ready.
        CustomZombieInit();

        // A subclass that sets DenyStartMainCoroutineOnInit must start CoMain itself, or the unit
        // never acts.
        if (!DenyStartMainCoroutineOnInit)
        {
            StartCoroutine(CoMain());
        }
    }

    public override IEnumerable<ICommonBehaviour> GetTargets()
    {
        return GameController.Instance.UnitRegister.GetUnitsForOtherTeam(Team);
    }

    protected virtual void CustomZombieInit()
    {
        // A negative SpawnLookDirectionX mirrors the sprite horizontally.
        BattleUnit.SpriteScale = new Vector3(SpawnLookDirectionX, 1f, 1f);
    }

    protected virtual IEnumerator CoBeforeMainLoop()
    {
        // The health bar stays hidden while the resurrect clip plays and is shown again
        // afterwards.
        if (ResurrectFrom != CreatureTemplate.CreatureType.None)
        {
            HealthBar.HiddenByPreparing = true;
            ResurrectActions();
            IEnumerator resurrect = ProcessResurrect(clipResurrect);
            // The nested enumerator is stepped by hand and each of its yields is forwarded, so the
            // whole sequence runs inside the one coroutine started by StartCoroutine.
            while (resurrect.MoveNext())
            {
                yield return resurrect.Current;
            }

            HealthBar.HiddenByPreparing = false;
        }

        // The unit can die during the resurrect, so facing and the bonus visual are updated only
        // for a live unit.
        if (!IsDead)
        {
            BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1f, 1f);
            Randomizer.UpdateVisualBonusEffect();
        }
    }

    protected virtual IEnumerator CoMain()
    {
        IEnumerator before = CoBeforeMainLoop();
        while (before.MoveNext())
        {
            yield return before.Current;
        }

        // Each pass chooses exactly one action and runs it to its end before the next choice; the
        // loop ends on death.
        while (!IsDead)
        {
            CheckTimelessWhileInMainCoroutine();

            // Dropping a dead target lets GetMeleeTarget look for a new one.
            if (Target != null && Target.IsDead)
            {
                ClearTarget();
            }

            IEnumerator action;
            // A frozen unit only idles if it has an idle clip; without one it keeps acting
            // normally.
            if (FreezeDebuffActive && HaveIdle)
            {
                action = CoIdle(ClipIdle);
            }
            else
            {
                // When a forced target has changed the move direction, the current target is
                // dropped.
                if (UnitMover.ApplyChangeMoveDirByForcedTarget())
                {
                    ClearTarget();
                }

                // A melee target in reach always wins over moving. Otherwise NeedWalk decides
                // between walking and resting.
                ICommonBehaviour meleeTarget = Targeter.GetMeleeTarget(Target, ExtraMoveX);
                if (meleeTarget != null)
                {
                    action = CoAttackTarget(meleeTarget);
                }
                else if (NeedWalk())
                {
                    action = CoWalk();
                }
                else
                {
                    action = CoRest();
                }
            }

            while (action.MoveNext())
            {
                yield return action.Current;
            }

            // Checked after every action: a unit that has left the battlefield raises its run-away
            // event, destroys itself and ends the loop.
            if (IsAwayFromBattlefield())
            {
                RaiseRunAwayEvent();
                Destroy();
                yield break;
            }
        }
    }

    private IEnumerator CoAttackTarget(ICommonBehaviour meleeTarget)
    {
        UnitMover.LookAt(meleeTarget);
        BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1f, 1f);
        // IsAttackingMeleeTarget is set here only when SetTarget accepts the target.
        if (SetTarget(meleeTarget))
        {
            IsAttackingMeleeTarget = true;
        }

        IEnumerator wait = CoBeforeMeleeAttack(ClipIdle);
        while (wait.MoveNext())
        {
            yield return wait.Current;
        }

        // The target may die or be cleared during the wait. In that case one physics frame passes
        // before the main loop chooses again, so the loop never spins without yielding.
        if (IsDead || Target == null || Target.IsDead)
        {
            yield return WaitFor.FixedUpdate;
            yield break;
        }

        IEnumerator attack = CoAttack();
        while (attack.MoveNext())
        {
            yield return attack.Current;
        }
    }

    protected virtual bool NeedWalk()
    {
        // Random.Range with int arguments returns 0 to 99. So with Agility 30 the unit walks in 30
        // of 100 rolls, with 0 it never walks, and with 100 or more it always walks; it also
        // always walks when it cannot rest.
        return !CanRest || UnityEngine.Random.Range(0, 100) < Agility;
    }

    protected virtual IEnumerator CoWalk()
    {
        int clip = ClipMove;
        BattleUnit.PlayClip(clip, OnWalkTriggered);
        // Moves forward each fixed update until the walk clip ends. It stops early on death or as
        // soon as a melee target comes into reach.
        do
        {
            if (IsDead || Targeter.GetMeleeTarget(Target, ExtraMoveX) != null)
            {
                break;
            }

            UnitMover.MoveForward();
            yield return WaitFor.FixedUpdate;
        } while (!BattleUnit.IsClipEnded);

        // Clearing the delegate stops OnWalkTriggered from firing for this clip later.
        BattleUnit.ClearEventDelegate(clip);
    }

    protected virtual IEnumerator CoRest()
    {
        return CoIdle(ClipIdle);
    }

    protected virtual IEnumerator CoAttack()
    {
        // The crit is rolled once per swing, before the clip is chosen, so the critical clip and
        // the damage from OnAttackTriggered always agree.
        IsNextAttackCritical = Creature.MeleeDamage.CheckIfCritical();
        // A clip id of 0 means there is no critical clip, and a random melee clip is used instead.
        int clip = (ClipMeleeCritical != 0 && IsNextAttackCritical) ? ClipMeleeCritical : GetRandomMeleeAttackClip();
        IsAttackingMeleeTarget = true;

        BattleUnit.PlayClip(clip, OnAttackTriggered);
        do
        {
            yield return WaitFor.FixedUpdate;
        } while (!IsDead && !BattleUnit.IsClipEnded);

        BattleUnit.ClearEventDelegate(clip);
    }

    protected virtual void OnAttackTriggered()
    {
        Attack(IsNextAttackCritical);
    }

    protected virtual void OnWalkTriggered()
    {
    }

    protected virtual void PlayDeathSound()
    {
    }

    protected void ToggleSpecialGlow(bool isActive)
    {
        if (BattleUnit == null)
        {
            return;
        }

        if (isActive)
        {
            BattleUnit.SetGlowEffect(true, BattleUnit.GlowType.Blue);
        }
        else
        {
            // Switching the blue glow off leaves a red glow only while the Rage bonus is active.
            BattleUnit.SetGlowEffect(Randomizer.CurrentBonus == UnitRandomizer.Bonus.Rage, BattleUnit.GlowType.Red);
        }
    }

    protected void MakeFatalDamage(ICommonBehaviour dealer)
    {
        if (IsDead)
        {
            return;
        }

        // Maximum int damage that passes the shield, with no damage effect, applied from the side
        // opposite the unit's movement.
        AttackManager.DoAttack(dealer, this, int.MaxValue, DamageType.Melee, -Targeter.MoveDirectionX, options =>
        {
            options[AttackOption.DamagePastShield] = true;
            options[AttackOption.DenySpawnDamageEffect] = true;
        });
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        if (IsDead || IsImmortal)
        {
            return false;
        }

        bool isCritical = options.TryGet(AttackOption.Critical, false);
        bool needSparkSpawn = NeedSparkSpawn(dmgType);
        // Resist is applied before the crit doubling: 10 damage reduced to 6 by resist becomes 12
        // on a crit.
        int effectiveDamage = ApplyResistToDamage(dealer, dmgType, damage);

        // Sound is on by default. Range hits play the range sound, poison and fire play nothing,
        // and all other types play the melee hit.
        if (options.TryGet(AttackOption.PlaySound, true))
        {
            if (dmgType == DamageType.Range)
            {
                SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.RangeHit(dealer));
            }
            else if (dmgType != DamageType.Poison && dmgType != DamageType.Fire)
            {
                SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.MeleeHit(isCritical, dealer));
            }
        }

        if (isCritical)
        {
            // Doubling zero stays zero, so no blood or crit text appears when resist absorbs the
            // whole hit.
            effectiveDamage *= 2;
            if (effectiveDamage > 0)
            {
                SpawnBloodSplashAndCritText(dmgDirX);
            }
        }

        if (effectiveDamage > 0)
        {
            Creature.HealthPoints.Subtract(effectiveDamage, options.TryGet(AttackOption.DamagePastShield, false));
            SpawnDamageText(effectiveDamage, dmgType, isCritical, dealer);
        }

        // The damage effect still spawns for zero damage unless the option denies it.
        if (!options.TryGet(AttackOption.DenySpawnDamageEffect, false))
        {
            SpawnDamageEffect(dealer, dmgDirX, effectiveDamage, dmgType, needSparkSpawn);
        }

        // The base class receives the raw damage, not the resisted and doubled value.
        base.Attacked(dealer, damage, dmgType, dmgDirX, options);
        // Returns true only for the hit that kills; the fatal-damage event is raised before Die.
        if (IsDead)
        {
            Events.Instance.RaiseUnitReceivedFatalDamage(this);
            Die();
            return true;
        }

        if (dealer != null)
        {
            // A surviving hit from a known dealer may turn the unit towards that dealer.
            UnitMover.CheckChangeMoveDirByForcedTarget(-dmgDirX, dealer);
        }

        return false;
    }

    protected override void Die()
    {
        base.Die();
        PlayDeathSound();
        // The death clip coroutine starts after the base death handling and the death sound.
        StartCoroutine(CoDie(ClipDeath));
    }
}
