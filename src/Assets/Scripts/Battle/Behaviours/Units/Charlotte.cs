/*
 * Ranged unit that also shoots enemies at melee range. hasMeleeTarget is set true when the melee
 * routine runs and false when there is no melee target. While it is true, ClipFire returns the
 * near-fire clip and bullets start 0.1 inside the edge she faces.
 */
using System.Collections;
using UnityEngine;

public class Charlotte : HumanRangeBehaviour
{
    int clipFireNear;
    bool hasMeleeTarget;

    protected override int ClipFire
    {
        get
        {
            return hasMeleeTarget
                ? clipFireNear
                : base.ClipFire;
        }
    }

    protected override Vector2 BulletSpawnPos
    {
        get
        {
            var pos = base.BulletSpawnPos;

            if (hasMeleeTarget)
            {
                pos.x = Targeter.MoveDirectionX > 0
                    ? Right - 0.1f
                    : Left + 0.1f;
            }

            return pos;
        }
    }

    /// <summary>
    /// The near clip is read before the base initialisation runs.
    /// </summary>
    public override void InitHuman(Spawner.SpawnInfo info)
    {
        clipFireNear = info.BattleUnit.GetClip(ClipData.HashFireNear);

        base.InitHuman(info);
    }

    protected override IEnumerator CoHasNoMeleeTarget()
    {
        hasMeleeTarget = false;

        return base.CoHasNoMeleeTarget();
    }

    /// <summary>
    /// Does one step per call, in priority order: reload if needed, otherwise retarget if
    /// CoSetTarget yields anything, otherwise move vertically for a better angle, otherwise shoot.
    /// Each sub-routine is tried with MoveNext first, so one that yields nothing lets the next
    /// check run.
    /// </summary>
    protected override IEnumerator CoMeleeAttackTarget(ICommonBehaviour target)
    {
        hasMeleeTarget = true;

        if (!CanShootWithoutReload())
        {
            var reload = CoReload();
            while (reload.MoveNext())
            {
                yield return reload.Current;
            }
            yield break;
        }

        var changeTarget = CoSetTarget(target, ClipIdle);
        if (changeTarget.MoveNext())
        {
            do
            {
                yield return changeTarget.Current;
            } while (changeTarget.MoveNext());
            yield break;
        }

        if (!ShootingUtils.IsGoodShootAngle(target))
        {
            var moveToTarget = CoMoveToTargetVertically(target);
            if (moveToTarget.MoveNext())
            {
                do
                {
                    yield return moveToTarget.Current;
                } while (moveToTarget.MoveNext());
                yield break;
            }

            // The angle is bad but no vertical move is possible, so it waits one fixed step and
            // lets the caller try again.
            yield return WaitFor.FixedUpdate;
            yield break;
        }

        var shootAtCloseRange = CoShootAtCloseRange();
        while (shootAtCloseRange.MoveNext())
        {
            yield return shootAtCloseRange.Current;
        }
    }

    /// <summary>
    /// Waits out the pre-attack idle, then shoots only if both she and the target are still alive.
    /// </summary>
    protected IEnumerator CoShootAtCloseRange()
    {
        var waitAndThenShoot = CoBeforeMeleeAttack(ClipIdle);
        while (waitAndThenShoot.MoveNext())
        {
            yield return waitAndThenShoot.Current;
        }

        if (IsDead || Target.IsDead)
        {
            yield break;
        }

        var shoot = CoShoot();
        while (shoot.MoveNext())
        {
            yield return shoot.Current;
        }
    }
}
