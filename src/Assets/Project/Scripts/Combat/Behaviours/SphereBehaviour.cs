/*
 * A zombie that targets a distant non-support unit, speeds up as it closes in and then kills
 * itself. A non-unit target such as the base takes a melee attack once it is in melee zone. A unit
 * target within 10 units gets a small explosion and is converted to an offal creature. With no
 * target it walks or rests, and it is destroyed once it is away from the battlefield.
 * suicideTrigger marks the self-kill so the death sound is skipped, and Die hides the attached
 * light.
 */
using System.Collections;
using UnityEngine;

public class SphereBehaviour : ZombieBehaviour
{
    private const CreatureTemplate.CreatureType ConvertingPreyTo = CreatureTemplate.CreatureType.z_offal;

    private FxRotatingLight rotatingLight;
    private bool suicideTrigger;

    protected override void CustomZombieInit()
    {
        base.CustomZombieInit();

        var col = new Color(1f, 1f, 1f, 0.6f);
        // The light is parented under the sprite's parent, so it follows the sprite; the colour's
        // alpha is 0.6.
        rotatingLight = Game.Instance.LightsStorage.SpawnLight(LightsStorage.Color.LightBlue,
            BattleUnit.AnimatorSprite.transform.parent, col);
        rotatingLight.transform.localPosition = new Vector3(2f, 15f, 0.01f);
    }

    private ICommonBehaviour FindDistantTarget()
    {
        // Support units are never picked as targets.
        System.Func<ICommonBehaviour, bool> filter = t => t.Type != UnitType.Support;
        return Targeter.FindBestDistTargetForHumanAttacker(filter);
    }

    private IEnumerator MoveTo(ICommonBehaviour target)
    {
        // While frozen it only waits one physics step, without moving or changing its clip.
        if (IsFrozen)
        {
            yield return WaitFor.FixedUpdate;
            yield break;
        }

        BattleUnit.PlayClipIfNotPlaying(ClipMove);

        // The base is approached by plain forward movement rather than by steering to its XZ
        // point.
        if (target.Type == UnitType.Base)
            UnitMover.MoveForward();
        else
            UnitMover.MoveToXZ(target.XYZ.x, target.XYZ.z);

        yield return WaitFor.FixedUpdate;
    }

    #region FSM

    protected override IEnumerator CoMain()
    {
        yield return CoBeforeMainLoop();

        while (!IsDead)
        {
            CheckTimelessWhileInMainCoroutine();

            if (Target != null && Target.IsDead)
                ClearTarget();

            // If a forced target changes the move direction, the current target is dropped, and a
            // new one is searched for in the same iteration.
            var moveDirChanged = UnitMover.ApplyChangeMoveDirByForcedTarget();
            if (moveDirChanged)
                ClearTarget();
            
            if (Target == null)
            {
                var newTarget = FindDistantTarget();
                if (newTarget != null)
                {
                    SetTarget(newTarget);
                    SoundManager.Instance.TryPlayOn<SoundsBattle>(m =>
                    {
                        m.PlaySphereAgression(BattleUnit.AudioSource);
                    });
                }
            }

            if (Target != null)
            {

                var attackPoint = Target.XZ;
                if (Target.Type == UnitType.Base)
                    attackPoint.x = Targeter.MoveDirectionX == -1 ? Target.Right : Target.Left;

                var distToTargetSqr = (XZ - attackPoint).sqrMagnitude;
                // The cap of 10000 (100 units squared) keeps the speed formula below from going
                // negative.
                if (distToTargetSqr > 10000f)
                    distToTargetSqr = 10000f;

                var unitTarget = Target as CommonUnitBehaviour;
                if (unitTarget == null)
                {
                    // Non-unit targets are attacked in melee rather than converted.
                    if (Targeter.IsTargetInMeleeZone(Target))
                    {
                        IsNextAttackCritical = Creature.MeleeDamage.CheckIfCritical();
                        Attack(IsNextAttackCritical);
                        
                        suicideTrigger = true;
                        MakeFatalDamage(this);
                        // The continue makes the loop re-test IsDead right after the self-kill.
                        continue;
                    }
                }
                else if (distToTargetSqr <= 100f)
                {
                    // This branch is reached only for a unit target within 10 units (a squared
                    // distance of 100).
                    GameController.Instance.Explosions.SpawnSmallDeathExploson(unitTarget.XYZ);

                    unitTarget.ConvertTo(ConvertingPreyTo);
                    suicideTrigger = true;
                    MakeFatalDamage(this);
                    continue;
                    //kamikaze without any sound
                }

                // Speed grows as the gap shrinks. At the capped 10000 it is 0, so DefaultSpeed is
                // used. At 2500 it is 375, and at 100 it is 495.
                var speedPPS = (10000f - distToTargetSqr) / 20f;
                if (speedPPS < Creature.Speed.DefaultSpeed)
                    speedPPS = Creature.Speed.DefaultSpeed;

                Creature.Speed.SetCustomSpeed(speedPPS);

                yield return MoveTo(Target);
            }
            else
            {
                // Clearing the custom speed lets walking and resting use the default speed.
                Creature.Speed.SetCustomSpeed(null);

                if (!CanRest || NeedWalk())
                {
                    yield return CoWalk();
                    if (IsAwayFromBattlefield())
                    {
                        Destroy();
                        yield break;
                    }
                }
                else
                    yield return CoRest();
            }
        }
    }

    protected override IEnumerator CoWalk()
    {
        // One call lasts one move-clip cycle, advancing one step per physics update, and stops
        // early if the unit dies.
        BattleUnit.PlayClip(ClipMove);
        do
        {
            if (IsDead)
                yield break;

            UnitMover.MoveForward();

            yield return WaitFor.FixedUpdate;

        } while (!BattleUnit.IsClipEnded);
    }

    #endregion
    
    #region Effects

    protected override void PlayDeathSound()
    {
        // Skipped after either self-kill path, so a suicide stays silent.
        if (!suicideTrigger)
        {
            SoundManager.Instance.TryPlayOn<SoundsBattle>(m =>
            {
                m.PlaySphereDeath();
            });
        }
    }

    protected override void Die()
    {
        MarkDisintegrated();

        if (rotatingLight != null)
            rotatingLight.Hide();
        
        base.Die();
    }

    #endregion
}
