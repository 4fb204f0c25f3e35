/*
 * InitHuman stops the base class from starting its main coroutine, sets up the shooting geometry
 * if the unit has a weapon, and starts CoStates instead. CoStates waits out resurrection and, in
 * PvP, the blocked battle GUI. While the unit is alive it then picks one action per pass by
 * priority, runs it to the end, and destroys the unit if it has left the battlefield. The ranged
 * branch finds a target within shooting radius, reloads when the cage cannot pay for a shot, turns
 * to the target, and steps along z for a better angle. It then plays the fire clip, whose event
 * spends ammo and spawns bullets.
 */
using System.Collections;
using UnityEngine;

// A human with a gun: shoots the best target in the range of its weapon, reloads when the cage is empty,
// steps aside on the road to get a clear shot, and fights hand to hand what comes into its melee zone.
public class HumanRangeBehaviour : HumanBehaviour
{
    private readonly UnitShootingUtils shootingUtils = new UnitShootingUtils();

    protected UnitShootingUtils ShootingUtils
    {
        get { return shootingUtils; }
    }

    /// <summary>
    /// Clip ids come from BattleUnit. A ClipAim of 0 is treated as "no aim clip", and the idle clip
    /// is used in its place.
    /// </summary>
    protected virtual int ClipFire { get; set; }

    protected int ClipAim { get; set; }

    protected int ClipReload { get; set; }

    protected virtual Vector2 BulletSpawnPos
    {
        // The Vector2's y holds world z. For example, XYZ (100, 0, 40) with a weapon OffsetX of 15
        // facing -1 gives (85, 40).
        get { return new Vector2(XYZ.x + Creature.Weapon.OffsetX * Targeter.MoveDirectionX, XYZ.z); }
    }

    public override void InitHuman(Spawner.SpawnInfo info)
    {
        // Set before base.InitHuman so the base class does not start its own main loop.
        DenyStartMainCoroutineOnInit = true;
        base.InitHuman(info);

        // Without a weapon, shootingUtils is left uninitialised; the ranged search and the gizmos
        // both check for a weapon first.
        if (Creature.Weapon != null)
        {
            shootingUtils.Init(Targeter, () => BulletSpawnPos, Creature.Weapon.RangeRadius, Creature.Weapon.ShootAngle);
        }

        StartCoroutine(CoStates());
    }

    protected override void InitAnimationClips()
    {
        base.InitAnimationClips();

        ClipFire = BattleUnit.GetClip(ClipData.HashFire);
        ClipAim = BattleUnit.GetClip(ClipData.HashAim);
        ClipReload = BattleUnit.GetClip(ClipData.HashReload);
    }

    protected virtual IEnumerator CoStates()
    {
        // Nested enumerators are driven by hand with MoveNext and their Current is yielded again,
        // so every step runs inside this one coroutine.
        IEnumerator waitResurrect = CoResurrect();
        while (waitResurrect.MoveNext())
        {
            yield return waitResurrect.Current;
        }

        if (GameController.Settings.Mode == GameController.Mode.PvP)
        {
            while (!IsDead && GameController.Instance.PVPBattleGui.Blocked)
            {
                IEnumerator waitBlockIdle = CoPlayClipOnce(ClipIdle);
                while (waitBlockIdle.MoveNext())
                {
                    yield return waitBlockIdle.Current;
                }
            }
        }

        if (!IsDead)
        {
            // The sprite is turned to the move direction once, before the loop starts.
            BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1, 1);
            Randomizer.UpdateVisualBonusEffect();
        }

        while (!IsDead)
        {
            CheckTimelessWhileInMainCoroutine();

            if (Target != null && Target.IsDead)
            {
                ClearTarget();
            }

            IEnumerator action;
            // The order of these branches sets priority. Freeze leads to idling only if the unit
            // has an idle clip; otherwise it falls through to the later checks.
            if (FreezeDebuffActive && HaveIdle)
            {
                action = CoIdle(ClipIdle);
            }
            else if (IsMovingAwayFromBusWay)
            {
                action = CoMoveAwayFromBusWay();
            }
            else if (IsBanditLeavingBase())
            {
                action = CoMoveWithoutTarget();
            }
            else if (CustomMainLoopAction != null)
            {
                action = CustomMainLoopAction;
            }
            else
            {
                // If a forced target changes the move direction, the current target is dropped.
                if (UnitMover.ApplyChangeMoveDirByForcedTarget())
                {
                    ClearTarget();
                }

                ICommonBehaviour meleeTarget = Targeter.GetMeleeTarget(Target, ExtraMoveX);
                // A melee target wins over shooting; only without one does the ranged logic run.
                action = meleeTarget != null ? CoMeleeAttackTarget(meleeTarget) : CoHasNoMeleeTarget();
            }

            while (action.MoveNext())
            {
                yield return action.Current;
            }

            // A custom action runs once and is then cleared, but only if the property still holds
            // that same enumerator.
            if (action == CustomMainLoopAction)
            {
                CustomMainLoopAction = null;
            }

            // This is checked after every action: a unit that has left the battlefield raises the
            // run-away event and is destroyed.
            if (IsAwayFromBattlefield())
            {
                RaiseRunAwayEvent();
                Destroy();
                yield break;
            }
        }
    }

    protected virtual IEnumerator CoMeleeAttackTarget(ICommonBehaviour target)
    {
        return CoAttackMelee(target, ClipIdle);
    }

    protected virtual IEnumerator CoHasNoMeleeTarget()
    {
        ICommonBehaviour target = null;
        if (Creature.Weapon != null)
        {
            // Looks for the best target within the shooting radius, excluding targets this unit
            // would only fight in melee; the current Target is passed in.
            target = Targeter.FindBestDistTargetForRangedHumanAttacker(Target,
                t => !WillOnlyMeleeAttackTarget(t) && shootingUtils.IsTargetInShootRangeRadius(t));
        }

        IEnumerator action;
        if (target == null)
        {
            // With nothing to shoot, the unit walks toward any target the attacker search finds.
            // With no target at all, it idles in PvP and walks on in other modes.
            ICommonBehaviour distantTarget = Targeter.FindBestDistTargetForHumanAttacker(t => true);
            if (distantTarget != null)
            {
                action = CoMoveTo(distantTarget);
            }
            else
            {
                action = GameController.Settings.Mode == GameController.Mode.PvP ? CoIdle(ClipIdle) : CoMoveWithoutTarget();
            }
        }
        else if (!CanShootWithoutReload())
        {
            // Reloading happens only when there is a target to shoot and the cage cannot pay for a
            // shot.
            action = CoReload();
        }
        else
        {
            action = CoShootTarget(target);
        }

        while (action.MoveNext())
        {
            yield return action.Current;
        }
    }

    private IEnumerator CoShootTarget(ICommonBehaviour target)
    {
        // If CoSetTarget yields even once, this pass ends after it and the shot waits for a later
        // pass. A shot fires only when the target was already set.
        IEnumerator changeTarget = CoSetTarget(target, ClipAim != 0 ? ClipAim : ClipIdle);
        if (changeTarget.MoveNext())
        {
            do
            {
                yield return changeTarget.Current;
            } while (changeTarget.MoveNext());
            yield break;
        }

        // At a bad angle, if MoveByZ moves the unit, the pass plays one fixed step of movement and
        // ends. If it cannot move, the unit shoots anyway.
        if (!shootingUtils.IsGoodShootAngle(target))
        {
            IEnumerator moveToTarget = CoMoveToTargetVertically(target);
            if (moveToTarget.MoveNext())
            {
                do
                {
                    yield return moveToTarget.Current;
                } while (moveToTarget.MoveNext());
                yield break;
            }
        }

        IEnumerator shoot = CoShoot();
        while (shoot.MoveNext())
        {
            yield return shoot.Current;
        }
    }

    protected virtual bool WillOnlyMeleeAttackTarget(ICommonBehaviour target)
    {
        return false;
    }

    protected bool CanShootWithoutReload()
    {
        return Creature.Weapon.Cage.CanSpendAmmo(Creature.Weapon.NeedAmmoToShoot);
    }

    protected IEnumerator CoReload()
    {
        return CoReload(ClipReload, Creature.Weapon.Cage.AmmoOnReload);
    }

    protected IEnumerator CoReload(int clip, int ammoOnReload)
    {
        // Ammo is refilled only after the reload clip finishes and only if the unit is still
        // alive; dying mid-reload leaves the cage as it was.
        IEnumerator reload = CoPlayClipOnce(clip);
        while (reload.MoveNext())
        {
            yield return reload.Current;
        }

        if (!IsDead)
        {
            Creature.Weapon.Cage.Reload(ammoOnReload);
        }
    }

    protected IEnumerator CoMoveToTargetVertically(ICommonBehaviour target)
    {
        if (UnitMover.MoveByZ(target))
        {
            BattleUnit.PlayClipIfNotPlaying(ClipMove);
            yield return WaitFor.FixedUpdate;
        }
    }

    protected IEnumerator CoShoot()
    {
        int clip = ClipFire;
        // The clip's event calls OnShootTriggered. The delegate is cleared after the clip ends or
        // the unit dies, so a later play of the same clip does not fire again.
        BattleUnit.PlayClip(clip, OnShootTriggered);
        do
        {
            yield return WaitFor.FixedUpdate;
        } while (!IsDead && !BattleUnit.IsClipEnded);

        BattleUnit.ClearEventDelegate(clip);
    }

    protected void OnShootTriggered()
    {
        Fire(true);
    }

    protected virtual void Fire(bool spawnBullet, bool playSound = true)
    {
        Weapon weapon = Creature.Weapon;
        if (playSound)
        {
            SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.WeaponShoot(BattleUnit.AudioSource, weapon.Type));
        }

        var emitter = (this as NoiseManager.INoiseEntity).NoiseEmitter;
        emitter?.EmitNoise(weapon.WeaponNoise);
        // Ammo is spent even when no bullet is spawned, so firing without bullets still drains the
        // cage.
        weapon.Cage.SpendAmmo(weapon.NeedAmmoToShoot);

        if (!spawnBullet)
        {
            return;
        }

        Vector2 spawnPos = BulletSpawnPos;
        // One bullet per charge, all from the same spawn point with the same angle, direction and
        // team.
        for (int i = 0; i < weapon.Charges; i++)
        {
            Bullet bullet = Instantiate(GameController.Instance.Bullet);
            bullet.transform.position = new Vector3(spawnPos.x, XYZ.y, spawnPos.y);
            bullet.Init(this, weapon, XYZ, weapon.ShootAngle, gameObject.layer, Targeter.MoveDirectionX, Team);
        }
    }

    protected virtual void OnDrawGizmos()
    {
        if (Creature != null && Creature.Weapon != null)
        {
            shootingUtils.DrawGizmosHRBehaviour(Target);
        }
    }
}
