/*
 * Shooting geometry for a unit on the XZ plane. Init stores a firing cone: two rays from the
 * bullet spawn point, each at half the shoot angle from the facing direction, together with a
 * forward reach along x. Targets are treated as circles of diameter Width around their XZ
 * position. Callers check range with IsTargetInShootRangeRadius, and check aim either loosely with
 * TargetFilterCanMiss (the center is inside the cone) or strictly with IsGoodShootAngle (the
 * target fits inside the cone, or covers it). The spawn position and facing are read fresh on
 * every call, so results follow the unit as it moves and turns.
 */
using System;
using UnityEngine;

public class UnitShootingUtils
{
    private UnitTargeter Targeter { get; set; }

    private float halfShootAngleCos;
    private float halfShootAngleSin;
    private float halfShootAngleTan;
    private float weaponRangeRadius;
    private Func<Vector2> getBulletSpawnPos;

    /// <summary>
    /// Must run before any other method, because all the checks use these fields. shootAngle is the
    /// full cone width in degrees: 60 gives a half-angle of 30°, so cos ≈ 0.866, sin = 0.5 and tan
    /// ≈ 0.577.
    /// </summary>
    public void Init(UnitTargeter targeter, Func<Vector2> getBulletSpawnPos, float weaponRangeRadius, float shootAngle)
    {
        Targeter = targeter;
        this.getBulletSpawnPos = getBulletSpawnPos;
        this.weaponRangeRadius = weaponRangeRadius;

        var halfShootAngleRad = shootAngle / 2.0f * Mathf.Deg2Rad;
        halfShootAngleCos = Mathf.Cos(halfShootAngleRad);
        halfShootAngleSin = Mathf.Sin(halfShootAngleRad);
        halfShootAngleTan = Mathf.Tan(halfShootAngleRad);
    }

    /// <summary>
    /// A looser filter for shots allowed to miss. It excludes bases and needs only the target's
    /// center inside the cone, not its whole body.
    /// </summary>
    public bool TargetFilterCanMiss(ICommonBehaviour t)
    {

        if (t.Type == UnitType.Base)
            return false;
        if (!IsTargetInShootRangeRadius(t) || !IsGoodShootAngleCanMiss(t))
            return false;
        return true;
    }

    // ReSharper disable once InconsistentNaming
    private bool IsPointToTheRightRelativeToRay(LineEquation ray, Vector2 point, int lookDirX)
    {
        // Facing +x, "right of a ray" is the side IsPointBelow reports. Facing -x, the two sides
        // swap because the direction of travel along the ray is reversed.
        if (lookDirX > 0)
            return ray.IsPointBelow(point);
        return ray.IsPointAbove(point);
    }

    // ReSharper disable once InconsistentNaming
    private bool IsPointToTheLeftRelativeToRay(LineEquation ray, Vector2 point, int lookDirX)
    {
        if (lookDirX > 0)
            return ray.IsPointAbove(point);
        return ray.IsPointBelow(point);
    }

    // ReSharper disable once InconsistentNaming
    private bool IsPointInShootAngle(Vector2 angleVertexXZ, Vector2 pointXZ, LineEquation leftRay, LineEquation rightRay)
    {
        var lookDirX = Targeter.MoveDirectionX;
        // Points level with the vertex or behind it are rejected first. Without this, points
        // behind the vertex could also fall between the two lines, since the lines extend
        // backward.
        if ((pointXZ.x - angleVertexXZ.x) * lookDirX <= 0)
            return false;

        // The comparisons are strict, so a point lying exactly on a ray counts as outside.
        var isPointInside = IsPointToTheRightRelativeToRay(leftRay, pointXZ, lookDirX) && IsPointToTheLeftRelativeToRay(rightRay, pointXZ, lookDirX);

        return isPointInside;
    }

    // ReSharper disable once InconsistentNaming
    private bool IsGoodShootAngleCanMiss(ICommonBehaviour target)
    {
        var shootAngleVertexXZ = getBulletSpawnPos();

        // The left ray has slope +tan and the right ray has slope -tan, both through the spawn
        // point. Together they bound the cone on whichever side the unit faces.
        var leftRay = LineEquation.FromPointAndAngleTangent(shootAngleVertexXZ, halfShootAngleTan);
        var rightRay = LineEquation.FromPointAndAngleTangent(shootAngleVertexXZ, -halfShootAngleTan);

        // if target is fully in shoot angle -> OK
        if (IsPointInShootAngle(shootAngleVertexXZ, target.XZ, leftRay, rightRay))
            return true;

        return false;
    }

    /// <summary>
    /// Tests the target's nearest edge. For example, facing +1 with the spawn at x = 0 and a target
    /// at x = 10 of width 4, the nearest edge is at 8, so the target is in range if the radius is
    /// at least 8.
    /// </summary>
    public bool IsTargetInShootRangeRadius(ICommonBehaviour target)
    {
        float xShootSpawn = getBulletSpawnPos().x;
        var lookDirX = Targeter.MoveDirectionX;

        float targetNearestX = target.XYZ.x - target.Width / 2 * lookDirX;
        float xdiff = (targetNearestX - xShootSpawn) * lookDirX;
        // target is not in front ->
        if (xdiff < 0)
        {
            // When the near edge is behind the spawn, the target still counts if its far edge
            // reaches the spawn or beyond it, meaning the target straddles the muzzle. Range is
            // not checked in this case.
            float targetMostRemoteX = target.XYZ.x + target.Width / 2 * lookDirX;
            float xFullDiff = (targetMostRemoteX - xShootSpawn) * lookDirX;
            return xFullDiff >= 0;
        }

        return xdiff <= weaponRangeRadius;
    }

    public bool IsPositionInShootRangeRadius(float positionX)
    {
        float xShootSpawn = getBulletSpawnPos().x;
        var lookDirX = Targeter.MoveDirectionX;

        float xdiff = (positionX - xShootSpawn) * lookDirX;
        // Both ends are inclusive: a position from 0 up to the radius ahead of the spawn point
        // passes.
        return (xdiff >= 0) && (xdiff <= weaponRangeRadius);
    }

    /// <summary>
    /// Accepts the target if its whole circle lies inside the cone, or if it is wide or close
    /// enough to fill the cone.
    /// </summary>
    public bool IsGoodShootAngle(ICommonBehaviour target)
    {
        var shootAngleVertexXZ = getBulletSpawnPos();

        var leftRay = LineEquation.FromPointAndAngleTangent(shootAngleVertexXZ, halfShootAngleTan);
        var rightRay = LineEquation.FromPointAndAngleTangent(shootAngleVertexXZ, -halfShootAngleTan);

        // if target is fully in shoot angle -> OK
        if (IsTargetFullyInShootAngle(shootAngleVertexXZ, target, leftRay, rightRay))
            return true;

        if (IsShootAngleFullyCoveredByTarget(shootAngleVertexXZ, target, leftRay, rightRay))
            return true;

        // target is outside of range at least partially
        return false;
    }

    private Vector2 GetPerpendicularDirectionToLeftRay()
    {
        var lookDirX = Targeter.MoveDirectionX;
        // The unit direction along the left ray, flipped with the facing. The perpendicular taken
        // from it is used to find the target edge on that ray's side.
        var dirToLeftRay = new Vector2(halfShootAngleCos * lookDirX, halfShootAngleSin * lookDirX);
        var perpendicularDirection = dirToLeftRay.Rotate90DegreesCounterclockwise();
        return perpendicularDirection;
    }

    private Vector2 GetPerpendicularDirectionToRightRay()
    {
        var lookDirX = Targeter.MoveDirectionX;
        var dirToRightRay = new Vector2(halfShootAngleCos * lookDirX, -halfShootAngleSin * lookDirX);
        var perpendicularDirection = dirToRightRay.Rotate90DegreesClockwise();
        return perpendicularDirection;
    }

    private Vector2 GetTargetPointNearLeftRay(ICommonBehaviour target)
    {
        Vector2 perpendicularDirection = GetPerpendicularDirectionToLeftRay();
        // Offsetting the center by half the width along the perpendicular gives the target's edge
        // point toward the left ray.
        Vector2 pointNearRay = target.XZ + perpendicularDirection * (target.Width / 2);
        return pointNearRay;
    }

    private Vector2 GetTargetPointNearRightRay(ICommonBehaviour target)
    {
        Vector2 perpendicularDirection = GetPerpendicularDirectionToRightRay();
        Vector2 pointNearRay = target.XZ + perpendicularDirection * (target.Width / 2);
        return pointNearRay;
    }

    // ReSharper disable once InconsistentNaming
    private bool IsPointToTheLeftOrOnRay(LineEquation ray, Vector2 point, int lookDirX)
    {
        if (lookDirX > 0) return ray.IsPointAboveOrOnLine(point);
        return ray.IsPointBelowOrOnLine(point);
    }

    // ReSharper disable once InconsistentNaming
    private bool IsPointToTheRightOrOnRay(LineEquation ray, Vector2 point, int lookDirX)
    {

        if (lookDirX > 0) return ray.IsPointBelowOrOnLine(point);
        return ray.IsPointAboveOrOnLine(point);

    }

    // ReSharper disable once InconsistentNaming
    private bool IsTargetFullyInShootAngle(Vector2 angleVertexXZ, ICommonBehaviour target, LineEquation leftRay,
        LineEquation rightRay)
    {
        // check if target is in shoot angle and is in front
        if (!IsPointInShootAngle(angleVertexXZ, target.XZ, leftRay, rightRay))
            return false;

        var lookDirX = Targeter.MoveDirectionX;
        // check any of left or right side of target is not between rays
        Vector2 pointOnSizeToLeftRay = GetTargetPointNearLeftRay(target);
        if (IsPointToTheLeftRelativeToRay(leftRay, pointOnSizeToLeftRay, lookDirX))
            return false;

        Vector2 pointOnSizeToRightRay = GetTargetPointNearRightRay(target);
        if (IsPointToTheRightRelativeToRay(rightRay, pointOnSizeToRightRay, lookDirX))
            return false;

        return true;
    }

    // ReSharper disable once InconsistentNaming
    private bool IsShootAngleFullyCoveredByTarget(Vector2 angleVertexXZ, ICommonBehaviour target, LineEquation leftRay,
        LineEquation rightRay)
    {
        // If the spawn point lies inside the target circle, the cone is covered outright. For
        // example, width 4 gives radiusSqr 4, so a target closer than 2 units qualifies.
        var touch = (target.XZ - angleVertexXZ).sqrMagnitude;
        var radiusSqr = 0.25f * target.Width * target.Width;
        var closeEnough = touch < radiusSqr;

        // target very close
        if (closeEnough)
            return true;

        // target behind us
        if ((target.XZ.x - angleVertexXZ.x)*Targeter.MoveDirectionX <= 0) return false;

        // check if target is behind the rays
        var lookDirX = Targeter.MoveDirectionX;
        var targetRightFromLeftRay = IsPointToTheRightOrOnRay(leftRay, target.XZ, lookDirX);
        var targetLeftFromRightRay = IsPointToTheLeftOrOnRay(rightRay, target.XZ, lookDirX);

        // check if rays are not inside of target
        Vector2 pointOnSizeToLeftRay = GetTargetPointNearLeftRay(target);
        Vector2 pointOnSizeToRightRay = GetTargetPointNearRightRay(target);

        // target's behind both rays
        // check if rays are completely inside
        if (targetRightFromLeftRay && targetLeftFromRightRay)
        {
            // left ray too close - not true
            if (IsPointToTheRightRelativeToRay(leftRay, pointOnSizeToLeftRay, lookDirX))
                return false;
            if (IsPointToTheLeftRelativeToRay(rightRay, pointOnSizeToRightRay, lookDirX))
                return false;
            return true;
        }

        // target is behind right ray only
        // check if left ray is completely inside
        if (targetLeftFromRightRay)
        {
            // With the center past the left ray, it is enough for the right-side edge to reach the
            // right ray or go past it.
            return IsPointToTheRightOrOnRay(rightRay, pointOnSizeToRightRay, lookDirX);
        }

        // target is behind left ray only
        // check if right ray is completely inside
        return IsPointToTheLeftOrOnRay(leftRay, pointOnSizeToLeftRay, lookDirX);

    }

    /// <summary>
    /// Editor debug drawing of the two cone rays out to the weapon range. Red means no target, a
    /// dead target or one out of range; yellow means in range but badly angled; green means a good
    /// shot.
    /// </summary>
    public void DrawGizmosHRBehaviour(ICommonBehaviour target)
    {
        Vector2 xz = getBulletSpawnPos();
        Vector3 shootPosition = new Vector3(xz.x, 0, xz.y);
        float cos = halfShootAngleCos;
        float sin = halfShootAngleSin;

        Vector3 topDir = new Vector3(cos, 0.0f, sin);
        Vector3 botDir = new Vector3(cos, 0.0f, -sin);

        float range = weaponRangeRadius;

        Vector3 topPos = shootPosition + topDir * range * Targeter.MoveDirectionX;
        Vector3 botPos = shootPosition + botDir * range * Targeter.MoveDirectionX;

        if (target == null || target.IsDead || !IsTargetInShootRangeRadius(target))
            Gizmos.color = Color.red;
        else if (!IsGoodShootAngle(target))
            Gizmos.color = Color.yellow;
        else
            Gizmos.color = Color.green;

        Gizmos.DrawLine(shootPosition, topPos);
        Gizmos.DrawLine(shootPosition, botPos);
    }
}
