/*
 * Moves one unit a step at a time across the battle XZ plane, and controls its facing. The
 * strategy methods MoveByZ, MoveInterceptStep and MoveOutflankStep each pick a destination point
 * and pass it to MoveToXZ or MoveForward. These limit the step to speed × fixedDeltaTime, steer
 * around the bus corner outside PvP, and commit the step through TrySetNewPositionAvoidingFire,
 * which refuses steps into fire. Init must run first, since every method reads owner and targeter.
 * Facing follows either the targeter's free direction or the nearest enemy recorded as a forced
 * target.
 */
using UnityEngine;

public class UnitMover
{
    private const float BusExtraCornerSpaceZ = 8f;

    public const float BusExtraCornerSpaceX = 6;
    public const float OffsetToBusCornerX = 156;

    public const float BusCornerX = -191;
    public const float BusCornerZ = 64;
    public const float BusWheelCenter = -217;

    public const float FreezeSlowdown = 0.15f;

    /// <summary>
    /// Set only by Init; all movement is written to owner.XZ.
    /// </summary>
    private ICommonBehaviour owner;
    private UnitTargeter targeter;
    private IFireZonesTracker fireZonesTracker;
    private bool avoidBus;

    private ICommonBehaviour target;
    /// <summary>
    /// A per-target z offset, so several attackers aim at different heights of the same target. It
    /// is kept until Target changes.
    /// </summary>
    private float randomOffsetZ;

    /// <summary>
    /// The nearest enemy unit that asked to turn this unit around, with its distance at the time it
    /// was recorded. It is cleared once that unit is null or dead.
    /// </summary>
    private UnitMover.MoveByForcedTargetData moveByForcedTarget;
    private class MoveByForcedTargetData
    {
        public CommonUnitBehaviour ForcedTarget { get; set; }
        public float Dist { get; set; }
    }

    public ICommonBehaviour Target
    {
        get => target;
        set
        {
            // Assigning the same target again keeps the existing random offset.
            if (value != target)
            {
                target = value;
                if (target != null)
                {
                    RecalcRandomOffsetY(value);
                }
            }
        }
    }

    public IFireZonesTracker FireZonesTracker => fireZonesTracker;

    public bool EnableFireZoneTracker { get; set; }

    public void Init(CommonUnitBehaviour owner, UnitTargeter targeter, IFireZonesTracker fireZonesTracker)
    {
        this.owner = owner;
        this.targeter = targeter;
        this.fireZonesTracker = fireZonesTracker;

        this.EnableFireZoneTracker = true;

        avoidBus = GameController.Settings.Mode != GameController.Mode.PvP;
    }

    private void RecalcRandomOffsetY(ICommonBehaviour target)
    {
        // For example, target depth 10 and MeleeZoneZ 4 give a range of 8, so the offset falls
        // between 0 and 8. It is negated when the target is at or above the owner's z, so the aim
        // shifts toward the owner's side of the target.
        var range = target.Depth / 2 + targeter.MeleeZoneZ - 1;
        this.randomOffsetZ = Random.Range(0, range);
        if (Target.XYZ.z >= owner.XYZ.z)
        {
            // если z цели больше z моба, то оффсетим в меньшую сторону
            randomOffsetZ = -randomOffsetZ;
        }
    }

    private Vector2 GetTargetXZ(ICommonBehaviour target)
    {
        Vector2 xy = owner.XZ;

        float pointAZ = target.XYZ.z;
        float pointBZ = target.XYZ.z + randomOffsetZ;

        float pointC_Z;
        // For example, with owner z 50, target z 52 and offset -5, point B is 47. The signs of +2
        // and -3 differ, so the aim falls back to the target center, 52. The signs also differ
        // when the owner already has the target's z and the offset is nonzero.
        if (System.Math.Sign(pointAZ - xy.y) != System.Math.Sign(pointBZ - xy.y))
        {
            // если оффсет по z моба в другую сторону, то наводимся в центр
            pointC_Z = pointAZ;
        }
        else
        {
            pointC_Z = pointBZ;
        }

        var pointC = new Vector2(target.XYZ.x, pointC_Z);

        return pointC;
    }

    public bool MoveByZ(ICommonBehaviour target)
    {
        if (target == null) return false;

        var xy = owner.XZ;
        
        Vector2 pointC = GetTargetXZ(target);

        var dz = Mathf.Abs(xy.y - pointC.y);
        // Returns false once the owner is within 0.0001 of the aim z, which tells the caller the z
        // alignment is finished.
        bool isSameZ = dz <= 0.0001f;
        if (isSameZ)
        {
            // моб вышел на линию цели, перестаем обрабатывать флаг "оффсет по z"
            return false;
        }

        return MoveToXZ(xy.x, pointC.y);
    }

    public bool MoveInterceptStep(ICommonBehaviour target)
    {
        // Bandit truck: once past the truck's left edge the unit just walks forward; until then it
        // heads for that edge at its aim z.
        if (target is BanditTruckBehaviour)
        {
            var pointC = GetTargetXZ(target);

            var truckLeft = target.Left;
            var isApproachedTruck = owner.XZ.x > truckLeft;
            if (isApproachedTruck)
            {
                return MoveForward();
            }
            else
            {
                return MoveToXZ(truckLeft, pointC.y);
            }
        }

        if (owner is CommonHumanBehaviour && target is BusBehaviour)
        {
            // A human chasing the bus aims 100 units to the right of the bus's x, at the bus's z.
            var pointC = target.XYZ.x + 100;
            var pointD = target.XYZ.z;
            return MoveToXZ(pointC, pointD);
        }

        if (target.Type == UnitType.Base)
        {
            return MoveForward();
        }

        var posA = owner.XZ;
        var posC = GetTargetXZ(target);

        float speedA = owner.Creature.Speed.MoverSpeed;
        float speedC = target.Creature.Speed.MoverSpeed;
        
        // A target that does not move is approached in a straight line.
        if (speedC == 0f)
        {
            return MoveToXZ(posC.x, posC.y);
        }

        // l1 is the z gap the owner must cover; l2 is the x gap the target must cover. t1 and t2
        // are the times each needs.
        var l1 = Mathf.Abs(posC.y - posA.y);
        var l2 = Mathf.Abs(posC.x - posA.x);
        
        var t1 = l1/speedA;
        var t2 = l2/speedC;
        var didA_wider = t1 <= t2;
        
        if (! didA_wider)
        {
            // If the owner cannot reach the target's z before the target covers the x gap, it
            // moves purely in z and waits on the target's line.
            return MoveToXZ(posA.x, posC.y);
        }
        else
        {
            // Solves sqrt(x² + l1²) = k·(l2 − x): the x the owner advances so that its diagonal
            // path and the target's approach end together. With k = 1 the square terms cancel,
            // which gives the linear formula. For example, l1 3 and l2 5 give x 1.6: the owner
            // walks 3.4 and the target 5 − 1.6 = 3.4.
            var k = speedA/speedC;
            var p = k*k*(l1*l1 + l2*l2) - l1*l1;

            float newXa;
            if (Mathf.Abs(k-1)<0.01f)
            {
                newXa = (l2*l2 - l1*l1)/(2*l2);
            }
            else
            {
                newXa = (k*k*l2 - Mathf.Sqrt(p))/(k*k - 1);
            }

            var newTargetPoint = new Vector2(posA.x + newXa * targeter.MoveDirectionX, posC.y);
            return MoveToXZ(newTargetPoint.x, newTargetPoint.y);
        }
    }

    public bool MoveOutflankStep(ICommonBehaviour target)
    {
        var targetUnit = target as CommonUnitBehaviour;
        if (targetUnit == null)
        {
            return MoveForward();
        }

        // The target's melee band in z is its z ± (MeleeZoneZ + 1). Outflanking is needed only if
        // the owner's Front..Back span touches or overlaps that band.
        float liftedZoneZ = targetUnit.Targeter.MeleeZoneZ + 1;
        float lifted = target.XYZ.z + liftedZoneZ;
        float lowered = target.XYZ.z - liftedZoneZ;

        float ownerBack = owner.Back;
        float ownerFront = owner.Front;

        bool isLiftingRequired = UnitMath.GetIntersectionSizeOf2Segments(lowered, lifted, ownerFront, ownerBack) >= 0;
        if (!isLiftingRequired)
        {
            return MoveForward();
        }
        
        var offsetUpZ = lifted + owner.Depth / 2;
        var offsetDownZ = lowered - owner.Depth / 2;

        // z is limited to 0..92. For example, with a target at z 40, MeleeZoneZ 4 and owner depth
        // 10, the band is 35..45 and the candidates are 50 and 30; an owner at z 42 takes 50,
        // since 8 < 12.
        var isOffsetUpPossible = offsetUpZ <= 92;
        var isOffsetDownPossible = offsetDownZ >= 0;
        
        if (!isOffsetUpPossible && !isOffsetDownPossible)
        {
            return MoveForward();
        }

        float offsetZ;
        if (isOffsetUpPossible && isOffsetDownPossible)
        {
            var distUp = offsetUpZ - owner.XYZ.z;
            var distDown = owner.XYZ.z - offsetDownZ;
            offsetZ = distUp < distDown ? offsetUpZ : offsetDownZ;
        }
        else
        {
            offsetZ = isOffsetUpPossible ? offsetUpZ : offsetDownZ;
        }

        // The x just short of the target's melee X zone. dx is raised to at least the z distance,
        // so the x step is never smaller than the z step, and to at least 2, so the unit always
        // advances.
        var x = target.XYZ.x - owner.Width/2 - targetUnit.Targeter.MeleeZoneX - 1;
        var minWay = Mathf.Abs(offsetZ - owner.XYZ.z);
        var dx = x - owner.XYZ.x;
        if (dx < minWay) dx = minWay;
        if (dx < 2) dx = 2f;
        x = owner.XYZ.x + dx;
        
        return MoveToXZ(x, offsetZ);
    }

    public bool MoveForward()
    {
        var posA = owner.XZ;
        // Steps along the current facing. The step uses MoverSpeed as it is; GetFreezeSlowdown is
        // not applied here.
        var dx = owner.Creature.Speed.MoverSpeed * Time.fixedDeltaTime * targeter.MoveDirectionX;
        var posC = new Vector2(posA.x + dx, posA.y);
        
        return TrySetNewPositionAvoidingFire(posA, posC);
    }

    public bool MoveToXZ(float destPosX, float destPosZ)
    {
        var posA = owner.XZ;

        // Returns false when already exactly at the destination, which tells callers there was no
        // movement.
        if (posA.x == destPosX && posA.y == destPosZ)
        {
            return false;
        }


        var speed = owner.Creature.Speed.MoverSpeed * Time.fixedDeltaTime;
        var posC = new Vector2(destPosX, destPosZ);

        // Outside PvP, a unit moving right from left of the bus corner toward a point above the
        // corner's z is kept off the bus. The destination x is pulled to at least the corner, and
        // if the line to it is steeper than the line to the corner, the unit heads for the corner
        // first. For example, from (-250, 40) the corner slope is 24/59 ≈ 0.41; (-100, 90) has
        // slope 0.33 and is kept, while (-180, 90) has slope 0.71 and is replaced by the corner.
        if (avoidBus
            && targeter.MoveDirectionX > 0
            && posA.x < BusCornerX-0.01f
            && posC.y > BusCornerZ)
        {
            if (posC.x < BusCornerX)
            {
                posC.x = BusCornerX;
            }

            var atanCall = (posC.y - posA.y) / (posC.x - posA.x);
            var atanTo = (BusCornerZ - posA.y) / (BusCornerX - posA.x);
            if (atanCall > atanTo)
            {
                posC = new Vector2(BusCornerX, BusCornerZ);
            }
        }

        Vector2 posE = Vector2.MoveTowards(posA, posC, speed);

        var isNewPositionOk = TrySetNewPositionAvoidingFire(posA, posE);
        if (isNewPositionOk)
        {
            return true;
        }
        
        // If the step is refused because of fire, the move is retried purely in z at the current
        // x. When the move already had no x component, it reports failure instead.
        if (posA.x == posC.x)
        {
            return false;
        }

        return MoveToXZ(posA.x, posC.y);
    }

    private bool TrySetNewPositionAvoidingFire(Vector2 oldPosition, Vector2 newPosition)
    {
        // With no tracker, or with tracking disabled, every step is accepted.
        if (fireZonesTracker == null || !EnableFireZoneTracker)
        {
            // нет огня - двигаемся по прямой к цели
            owner.XZ = newPosition;
            return true;
        }

        if (fireZonesTracker.IsInAnyFireZone(owner))
        {
            // юнит уже в огне и не будет себя беречь, может только двигаться дальше по огню
            owner.XZ = newPosition;
            return true;
        }

        // The owner's bounds are shifted by the step delta and tested before the step is
        // committed. The dummy is static and shared by all movers, and it is set again before each
        // test.
        boundsDummy.Set(owner, newPosition - oldPosition);

        var isAtFire = fireZonesTracker.IsInAnyFireZone(boundsDummy);
        if (!isAtFire)
        {
            owner.XZ = newPosition;
            return true;
        }

        // A refused step leaves the position unchanged.
        return false;
    }
    
    private static BoundsDummy boundsDummy = new BoundsDummy();
    
    public bool SetAndLookAtForcedTarget(ICommonBehaviour forcedTarget)
    {
        if (forcedTarget.IsDead)
        {
            return false;
        }
        
        // A forced target that lies exactly at the owner's x counts as being to the right.
        int dir = owner.XZ.x > forcedTarget.XZ.x ? -1 : 1;
        CheckChangeMoveDirByForcedTarget(dir, forcedTarget);

        return ApplyChangeMoveDirByForcedTarget();
    }

    public bool ApplyChangeMoveDirByForcedTarget()
    {
        // A targeter that finds targets everywhere keeps its facing; forced targets are ignored.
        if (targeter.FindsTargetsEverywhere) return false;
        
        ValidateMoveByForcedTarget();
        if (moveByForcedTarget == null)
        {
            // With no valid forced target, the unit turns back to its free move direction.
            return LookAtDir(targeter.FreeMoveDirectionX);
        }

        return LookAt(moveByForcedTarget.ForcedTarget);
    }
    
    public void CheckChangeMoveDirByForcedTarget(int dirToForcedTarget, ICommonBehaviour forcedTarget)
    {
        if (targeter.FindsTargetsEverywhere) return;

        ValidateMoveByForcedTarget();

        // A candidate is recorded only if the owner is not already facing it, both are
        // CommonUnitBehaviour, and they are on different teams.
        if (targeter.MoveDirectionX == dirToForcedTarget)
        {
            // на цель смотрим, ничего не трогаем
            return;
        }
        
        var fUnit = forcedTarget as CommonUnitBehaviour;
        if (fUnit == null)
        {
            return;
        }

        var myUnit = owner as CommonUnitBehaviour;
        if (myUnit == null)
        {
            return;
        }

        if (forcedTarget.Team == owner.Team)
        {
            return;
        }

        var dist = Vector2.Distance(myUnit.XZ, fUnit.XZ);
        // The nearest candidate wins; a tie keeps the earlier one. The stored distance is a
        // snapshot taken when it was recorded.
        if (moveByForcedTarget == null || dist < moveByForcedTarget.Dist)
        {
            moveByForcedTarget = new MoveByForcedTargetData();
            moveByForcedTarget.ForcedTarget = fUnit;
            moveByForcedTarget.Dist = dist;
        }
    }

    private void ValidateMoveByForcedTarget()
    {
        if (moveByForcedTarget == null)
        {
            return;
        }
        
        if (moveByForcedTarget.ForcedTarget == null
            || moveByForcedTarget.ForcedTarget.IsDead)
        {
            moveByForcedTarget = null;
        }
    }

    public float GetFreezeSlowdown()
    {
        // A frozen owner moves at 0.15 of its speed; otherwise the factor is 1.
        return owner.IsFrozen ? FreezeSlowdown : 1f;
    }

    public bool LookAt(ICommonBehaviour target)
    {
        // A target at exactly the owner's x counts as being to the left.
        var dir = target.XZ.x > owner.XZ.x ? 1 : -1;
        return LookAtDir(dir);
    }

    private bool LookAtDir(int dir)
    {
        if (targeter.MoveDirectionX == dir)
        {
            return false;
        }

        targeter.MoveDirectionX = dir;
        // Facing is shown by mirroring the x scale. The method returns true only when the
        // direction actually changed.
        owner.Scale = new Vector3(dir, 1, 1);
        return true;
    }
}
