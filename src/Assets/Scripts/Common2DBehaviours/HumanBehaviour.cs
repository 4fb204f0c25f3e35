/*
 * Runs a human unit's battle AI as one long-running coroutine chosen at init: either a general
 * loop or a loop for units that head straight for the enemy base. Each pass of a loop checks
 * conditions in a fixed priority order. It then steps one sub-coroutine to completion by pumping
 * MoveNext by hand and starts over, so a state change is noticed only between actions. Both loops
 * share the meleeTargets buffer and the target-search helpers. They end when the unit dies, or
 * when, after a no-target move, it is found away from the battlefield, which raises the run-away
 * event and destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Random = UnityEngine.Random;

public class HumanBehaviour : CommonHumanBehaviour
{
    /// <summary>
    /// Buffer reused across passes and by both main loops; Targeter.FindMeleeTargets fills it and
    /// the loops search it for bases in melee range.
    /// </summary>
    private List<ICommonBehaviour> meleeTargets = new List<ICommonBehaviour>();

    public override void InitHuman(Spawner.SpawnInfo info)
    {
        base.InitHuman(info);

        if (!DenyStartMainCoroutineOnInit)
        {
            // Base attackers get the loop that heads for the enemy base first; every other human
            // uses CoMain. When DenyStartMainCoroutineOnInit is set, no loop is started here.
            IEnumerator mainCoroutine = Targeter.IsEnemyBaseAttacker() ? CoMainZombieBaseAttacker() : CoMain();
            StartCoroutine(mainCoroutine);
        }
    }
    
    protected override void ResurrectActions() 
    {
        base.ResurrectActions();
        // This visual type comes back with a tenth of its maximum HP removed after the base
        // resurrection; the cast truncates, so Max 205 loses 20, not 20.5.
        if (VisualType == CreatureTemplate.CreatureType.h_glenn2)
        {
            Creature.HealthPoints.Subtract((int)(Creature.HealthPoints.Max * 0.1f));
        }
    }
    
    protected IEnumerator CoMain()
    {
        // Pumping the inner enumerator by hand keeps every inner yield inside this coroutine, so
        // the unit does nothing else until resurrection handling finishes.
        IEnumerator waitResurrect = CoResurrect();
        while (waitResurrect.MoveNext())
        {
            yield return waitResurrect.Current;
        }

        if (GameController.Settings.Mode == GameController.Mode.PvP)
        {
            while (GameController.Instance.PVPBattleGui.Blocked)
            {
                IEnumerator waitBlockIdle = CoIdle(ClipIdle);
                // The idle is cut short as soon as the PvP block lifts, and a balloon is requested
                // on every step while it lasts.
                while (waitBlockIdle.MoveNext() && GameController.Instance.PVPBattleGui.Blocked)
                {
                    SpawnBalloon(UnitReplics.ReplicType.HumanStartPVP);
                    yield return waitBlockIdle.Current;
                }
            }
        }

        if (!IsDead)
        {
            BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1, 1);
            Randomizer.UpdateVisualBonusEffect();
        }

        // Each pass runs at most one action, in priority order: frozen idle, leaving the bus way,
        // bandit leaving base, queued custom action, high-priority distant target, melee target,
        // distant target, then wandering. Every action ends with continue, so conditions are
        // re-read before the next one.
        while (!IsDead)
        {
            CheckTimelessWhileInMainCoroutine();

            if (Target != null && Target.IsDead)
            {
                ClearTarget();
            }

            if (FreezeDebuffActive && HaveIdle)
            {
                IEnumerator waitIdle = CoIdle(ClipIdle);
                while (waitIdle.MoveNext())
                {
                    yield return waitIdle.Current;
                }
                
                continue;
            }
            if (IsMovingAwayFromBusWay)
            {
                IEnumerator wait = CoMoveAwayFromBusWay();
                while (wait.MoveNext())
                {
                    yield return wait.Current;
                }

                continue;
            }
            
            if (IsBanditLeavingBase())
            {
                IEnumerator wait = CoMoveWithoutTarget();
                while (wait.MoveNext())
                {
                    yield return wait.Current;
                }

                continue;
            }
            
            if (CustomMainLoopAction != null)
            {
                IEnumerator wait = CustomMainLoopAction;
                // Stops early if something else clears CustomMainLoopAction mid-action; nulling it
                // afterwards keeps the same action from being run twice.
                while (CustomMainLoopAction != null && wait.MoveNext())
                {
                    yield return wait.Current;
                }

                CustomMainLoopAction = null;

                continue;
            }
            bool moveDirChanged = UnitMover.ApplyChangeMoveDirByForcedTarget();
            if (moveDirChanged)
            {
                ClearTarget();
            }
            
            // These flags record which searches already ran this pass, so later steps reuse the
            // results instead of searching again.
            bool gotMeleeTargets = false;
            bool skipHighPriorityTargetSearch = false;
            // While already fighting in melee, or when an enemy base is inside the melee zone, the
            // high-priority distant search is skipped so the unit stays on its melee target.
            if (IsAttackingMeleeTarget)
            {
                skipHighPriorityTargetSearch = true;
            }
            else
            {
                gotMeleeTargets = true;
                Targeter.FindMeleeTargets(meleeTargets);
                bool meleeZoneGotBase = meleeTargets.Find(t => t.Type == UnitType.Base && Targeter.IsTargetInMeleeZone(t, ExtraMoveX)) != null;
                if (meleeZoneGotBase)
                {
                    skipHighPriorityTargetSearch = true;
                }
            }
            
            bool gotDistantTarget = false;
            ICommonBehaviour distantTarget = null;
            if (!skipHighPriorityTargetSearch)
            {
                gotDistantTarget = true;
                distantTarget = FindDistantTarget();

                if (distantTarget != null && Targeter.IsHighPriorityTarget(distantTarget))
                {
                    IEnumerator waitAttack = CoAttackOrMoveTo(distantTarget);
                    while (waitAttack.MoveNext())
                    {
                        yield return waitAttack.Current;
                    }

                    continue;
                }
            }

            if (!gotMeleeTargets)
            {
                Targeter.FindMeleeTargets(meleeTargets);
            }
            ICommonBehaviour meleeTarget = Targeter.GetMeleeTarget(meleeTargets, Target, ExtraMoveX);
            if (meleeTarget != null)
            {
                IEnumerator waitAttack = CoAttackMelee(meleeTarget, ClipIdle);
                while (waitAttack.MoveNext())
                {
                    yield return waitAttack.Current;
                }
                
                continue;
            }

            if (!gotDistantTarget)
            {
                distantTarget = FindDistantTarget();
            }
            if (distantTarget != null)
            {
                IEnumerator waitDistAttack = CoMoveTo(distantTarget);
                while (waitDistAttack.MoveNext())
                {
                    yield return waitDistAttack.Current;
                }
                
                continue;
            }

            // With nothing to attack, PvP units stand idle while other modes keep walking.
            IEnumerator action = (GameController.Settings.Mode == GameController.Mode.PvP) ? CoIdle(ClipIdle) : CoMoveWithoutTarget();
            while (action.MoveNext())
            {
                yield return action.Current;
            }

            // Checked only after a no-target action, so a unit that walked off the field is
            // reported as run away and destroyed, ending the coroutine.
            if (IsAwayFromBattlefield())
            {
                RaiseRunAwayEvent();
                Destroy();
                yield break;
            }
        }
    }

    private IEnumerator CoMainZombieBaseAttacker()
    {
        if (!IsDead)
        {
            Randomizer.UpdateVisualBonusEffect();
        }

        // Same one-action-per-pass pattern as CoMain, but leaving the bus way is checked before
        // the freeze idle, and there is no PvP wait or custom action.
        while (!IsDead)
        {
            CheckTimelessWhileInMainCoroutine();

            if (Target != null && Target.IsDead)
            {
                ClearTarget();
            }
            
            if (IsMovingAwayFromBusWay)
            {
                IEnumerator wait = CoMoveAwayFromBusWay();
                while (wait.MoveNext())
                {
                    yield return wait.Current;
                }

                continue;
            }
            if (FreezeDebuffActive && HaveIdle)
            {
                IEnumerator waitIdle = CoIdle(ClipIdle);
                while (waitIdle.MoveNext())
                {
                    yield return waitIdle.Current;
                }
                
                continue;
            }

            // The first CephalopodaBehaviour on the right team counts as the enemy base ahead of
            // the other team's actual base.
            ICommonBehaviour enemyBase =
                GameController.Instance.UnitRegister.GetUnits(UnitTeam.Right).FirstOrDefault(t => t is CephalopodaBehaviour)
                ?? GameController.Instance.GetOtherTeam(Team).Base;
            // Keeps walking to the base until it is in the vertical melee zone; a dead or missing
            // base falls through to the melee and outflank steps.
            if (enemyBase != null && !enemyBase.IsDead && !Targeter.IsTargetInVerticalMeleeZone(enemyBase))
            {
                IEnumerator waitDistAttack = CoMoveTo(enemyBase);
                while (waitDistAttack.MoveNext())
                {
                    yield return waitDistAttack.Current;
                }

                continue;
            }

            Targeter.FindMeleeTargets(meleeTargets);
            // Only a base or a CephalopodaBehaviour within melee reach is attacked here; other
            // melee-range units are ignored.
            ICommonBehaviour enemyBaseInMeleeRange = meleeTargets.Find(t =>
                (t.Type == UnitType.Base || t is CephalopodaBehaviour) && Targeter.IsTargetInMeleeZone(t, ExtraMoveX)
            );
            if (enemyBaseInMeleeRange != null)
            {
                IEnumerator waitAttack = CoAttackMelee(enemyBaseInMeleeRange, ClipIdle);
                while (waitAttack.MoveNext())
                {
                    yield return waitAttack.Current;
                }
                
                continue;
            }

            ICommonBehaviour distantTarget = FindDistantTargetExceptEnemyBase();
            if (distantTarget != null)
            {
                IEnumerator waitOutflank = CoOutflank(distantTarget);
                while (waitOutflank.MoveNext())
                {
                    yield return waitOutflank.Current;
                }

                continue;
            }

            IEnumerator action = CoMoveWithoutTarget();
            while (action.MoveNext())
            {
                yield return action.Current;
            }

            if (IsAwayFromBattlefield())
            {
                RaiseRunAwayEvent();
                Destroy();
                yield break;
            }
        }
    }
    
    /// <summary>
    /// If CoSetTarget yields even once, the whole step is spent draining it, and the target is
    /// neither attacked nor approached until the next pass.
    /// </summary>
    private IEnumerator CoAttackOrMoveTo(ICommonBehaviour target)
    {
        IEnumerator coSetTarget = CoSetTarget(target, ClipIdle);
        if (coSetTarget.MoveNext())
        {
            yield return coSetTarget.Current;
            while (coSetTarget.MoveNext())
            {
                yield return coSetTarget.Current;
            }

            yield break;
        }

        // No extra reach is added while already in melee, so an ongoing fight uses the plain melee
        // zone.
        bool isInMeleeZone = Targeter.IsTargetInMeleeZone(target, IsAttackingMeleeTarget ? 0 : ExtraMoveX);
        if (isInMeleeZone)
        {
            IEnumerator waitAttack = CoAttackMelee(target, ClipIdle);
            while (waitAttack.MoveNext())
            {
                yield return waitAttack.Current;
            }
        }
        else
        {
            IEnumerator waitMove = CoMoveTo(target);
            while (waitMove.MoveNext())
            {
                yield return waitMove.Current;
            }
        }
    }

    /// <summary>
    /// After leaving the bus way, only targets with z below 64 are considered; otherwise any target
    /// passes the filter.
    /// </summary>
    private ICommonBehaviour FindDistantTarget()
    {
        return DidMoveAwayFromBusWay
            ? Targeter.FindBestDistTargetForHumanAttacker(t => t.XYZ.z < 64)
            : Targeter.FindBestDistTargetForHumanAttacker(t => true);
    }

    private ICommonBehaviour FindDistantTargetExceptEnemyBase()
    {
        return DidMoveAwayFromBusWay
            ? Targeter.FindBestDistTargetForHumanAttacker(t => !UnitsManager.IsBase(t.CreatureType) && t.XYZ.z < 64)
            : Targeter.FindBestDistTargetForHumanAttacker(t => !UnitsManager.IsBase(t.CreatureType));
    }

    /// <summary>
    /// Moves a single outflank step and yields one fixed update either way; the clip shows idle
    /// when the step fails and move when it succeeds.
    /// </summary>
    private IEnumerator CoOutflank(ICommonBehaviour target)
    {
        bool moveStepSuccess = UnitMover.MoveOutflankStep(target);
        if (!moveStepSuccess)
        {
            BattleUnit.PlayClipIfNotPlaying(ClipIdle);
            yield return WaitFor.FixedUpdate;
            yield break;
        }

        BattleUnit.PlayClipIfNotPlaying(ClipMove);
        yield return WaitFor.FixedUpdate;
    }

    protected override void Die()
    {
        base.Die();
    }
}
