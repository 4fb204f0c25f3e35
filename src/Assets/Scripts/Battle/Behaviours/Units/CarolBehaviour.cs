/*
 * Melee unit that can leap onto a far target instead of walking to it. CoMoveTo checks the
 * distance and CheckTarget; for a leap it stores the target and the landing point, then plays the
 * critical melee clip with JumpAndAttack as its callback, which puts the unit next to the target
 * and attacks. In every other case the normal movement runs.
 */
using System.Collections;
using UnityEngine;

class CarolBehaviour : HumanBehaviour
{
    UnityEngine.Vector3 targetPosition;
    UnityEngine.Vector3 jumpPositionShift;

    protected override void Awake()
    {
        base.Awake();

        // Landing offset: MeleeZoneX toward -x, a fixed sprite y offset for one z unit, and -1 in
        // z.
        jumpPositionShift = new UnityEngine.Vector3(-Targeter.MeleeZoneX, -ApplyFixedSpriteOffsetY.Get(1), -1);
    }

    UnityEngine.Vector3 CalcTargetPosition()
    {
        return Target.XYZ + jumpPositionShift;
    }

    /// <summary>
    /// Does nothing if the unit died during the clip. If the target is gone or dead, the unit lands
    /// at the point stored when the leap started; otherwise it lands next to the target's current
    /// position and attacks.
    /// </summary>
    void JumpAndAttack()
    {
        if (IsDead)
        {
            return;
        }

        if (Target == null || Target.IsDead)
        {
            XYZ = targetPosition;
        }
        else
        {
            XYZ = CalcTargetPosition();
            Attack(true);
        }
    }

    /// <summary>
    /// For the Left team this is true when there is no right base or the unit is left of that
    /// base's left edge; the Right team is the mirror case. A null unit gives false.
    /// </summary>
    bool CheckIfUnitPassedEnemyBase(ICommonBehaviour unit)
    {
        if (unit == null)
        {
            return false;
        }

        switch (Team)
        {
            case UnitTeam.Left:
                return GameController.Instance.RightTeam.Base == null
                    || unit.XZ.x < GameController.Instance.RightTeam.Base.Left;
            case UnitTeam.Right:
                return GameController.Instance.LeftTeam.Base == null
                    || unit.XZ.x > GameController.Instance.LeftTeam.Base.Right;
            default:
                return true;
        }
    }

    /// <summary>
    /// A target qualifies if it is not a base, has passed the enemy base, and the landing bounds
    /// are outside every fire zone.
    /// </summary>
    bool CheckTarget(ICommonBehaviour target)
    {
        var boundsDummy = new BoundsDummy();
        boundsDummy.Set(target, jumpPositionShift);

        return !(target is CommonBaseBehaviour)
            && CheckIfUnitPassedEnemyBase(target)
            && !GameController.Instance.FireZonesTracker.IsInAnyFireZone(boundsDummy);
    }

    /// <summary>
    /// Squared distances are compared, so no square root is taken.
    /// </summary>
    protected override IEnumerator CoMoveTo(ICommonBehaviour target)
    {
        var distSqr = (XZ - target.XZ).sqrMagnitude;
        if (distSqr > BattleParams.Instance.CarolJumpRangeSqrMagnitude && CheckTarget(target))
        {
            SetTarget(target);
            targetPosition = CalcTargetPosition();
            return CoPlayClipOnce(ClipMeleeCritical, JumpAndAttack);
        }
        else
        {
            return base.CoMoveTo(target);
        }
    }
}
