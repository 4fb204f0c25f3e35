/*
 * Chooses attack targets for one owner unit from the target sequence passed to Init, so Init must
 * run before any query. Melee checks compare the target's extent with a zone reaching MeleeZoneX
 * ahead of the owner in MoveDirectionX and MeleeZoneZ either way in depth. The melee zone can be
 * shrunk by an extra move. GetMeleeTarget keeps the in-zone unit with the highest score from the
 * priority function that Init picks. Ranged queries check that a target is in front and within
 * view radius, unless FindsTargetsEverywhere is set. They then take the highest priority first and
 * the nearest front point second. Other methods give random picks, charge path checks and a
 * filtered list of other-team units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using Random = UnityEngine.Random;

public class UnitTargeter
{
    /// <summary>
    /// A default of zero makes the vertical zone the owner's exact depth.
    /// </summary>
    public const float VerticalMeleeZone = 0.0f;
    public const float HorizontalMeleeZone = 28f;

    int internalMoveDirX;
    public event Action MoveDirectionSetEvent = () => { };

    float personalHorizontalMeleeZone;
    float personalVerticalMeleeZone;

    /// <summary>
    /// Zero when the owner finds targets everywhere. Otherwise it is the direction passed to Init.
    /// </summary>
    public int FreeMoveDirectionX { get; private set; }

    public bool IsAttackingMeleeTarget { get; set; }

    public int MoveDirectionX
    {
        get
        {
            return internalMoveDirX;
        }
        set
        {
            internalMoveDirX = value;
            // The event is raised on every assignment, including the one in Init, even when the
            // value is unchanged.
            MoveDirectionSetEvent();
        }
    }

    /// <summary>
    /// The sequence is enumerated again on every query, so a lazy sequence always reflects the
    /// current units.
    /// </summary>
    IEnumerable<ICommonBehaviour> targets;
    public bool FindsTargetsEverywhere { get; private set; }

    public float MeleeZoneX
    {
        // A personal value of 0 means "use the default", so a personal zone can never be exactly
        // zero. For example, a personal value of 0 gives 28.
        get { return personalHorizontalMeleeZone == 0f ? HorizontalMeleeZone : personalHorizontalMeleeZone; }
        set { personalHorizontalMeleeZone = value; }
    }
    public float MeleeZoneZ
    {
        get { return personalVerticalMeleeZone == 0f ? VerticalMeleeZone : personalVerticalMeleeZone; }
        set { personalVerticalMeleeZone = value; }
    }

    CommonBehaviour owner;
    UnitTargetingInfo targetingInfo;
    Func<ICommonBehaviour, ICommonBehaviour, int> prioritySelector;

    bool isLookingForOtherMeleeTargetsWhenAttackingBase;


    public void Init(

            int freeMoveDirectionX,
            CommonBehaviour owner,
            IEnumerable<ICommonBehaviour> targets,
            bool findsTargetsEverywhere,
            float personalHorizontalMeleeZone = 0,
            float personalVerticalMeleeZone = 0)
    {
        this.owner = owner;
        MoveDirectionX = freeMoveDirectionX;
        FreeMoveDirectionX = findsTargetsEverywhere ? 0 : freeMoveDirectionX;
        this.targets = targets;
        FindsTargetsEverywhere = findsTargetsEverywhere;
        this.personalHorizontalMeleeZone = personalHorizontalMeleeZone;
        this.personalVerticalMeleeZone = personalVerticalMeleeZone;
        targetingInfo = DataReader.GetInstance().GetUnitTargetingInfo(owner.CreatureType);
        // Only human owners get the rule that keeps other units at full zone while they attack a
        // base.
        isLookingForOtherMeleeTargetsWhenAttackingBase = owner is CommonHumanBehaviour;

        // Humans and bandits use the human priority table. Every other creature uses the zombie
        // table.
        if (UnitsManager.IsHumanPersonOrUnCollectibleHuman(owner.CreatureType)
            || UnitsManager.IsBandit(owner.CreatureType))
        {
            prioritySelector = GetMeleeTargetPriorityForHumanAttacker;
        }
        else
        {
            prioritySelector = GetMeleeTargetPriorityForZombieAttacker;
        }
    }

    public void FindMeleeTargets(List<ICommonBehaviour> listToFill)
    {
        listToFill.Clear();
        foreach (var unit in targets)
        {
            if (IsTargetInMeleeZone(unit, 0))
            {
                listToFill.Add(unit);
            }
        }
    }

    public ICommonBehaviour GetMeleeTarget(IEnumerable<ICommonBehaviour> targetsList, ICommonBehaviour activeTarget, float extraMoveX)
    {
        int candidatePriority = int.MinValue;
        ICommonBehaviour result = null;
        foreach (var unit in targetsList)
        {
            var ownerZombie = owner as ZombieBehaviour;
            // Zombie owners skip bases when they started in the bus zone, or when they come from
            // the final wave and the base belongs to the right team.
            if (ownerZombie != null && unit.Type == UnitType.Base)
            {
                if (ownerZombie.InitedInBusZone)
                {
                    continue;
                }
                if (ownerZombie != null && ownerZombie.FromFinalWave && unit.Team == UnitTeam.Right)
                {
                    continue;
                }
            }
            var kamikaze = owner as KamikazeBehaviour;
            // In Rage mode, kamikazes ignore units at or past the barricade's x.
            if (kamikaze != null && GameController.Settings.Mode == GameController.Mode.Rage)
            {
                if (unit.XYZ.x >= GameController.BarricadePosition.x)
                {
                    continue;
                }
            }
            // The extra move shrinks the zone for units that are not being kept. For example, with
            // MeleeZoneX 28 and extraMoveX 10, a new unit must overlap within 18, while the
            // current target is tested with the full 28.
            float extraMoveXUsed;
            if (IsAttackingMeleeTarget && activeTarget == unit)
            {
                extraMoveXUsed = 0f; // Keep current target
            }
            else if (isLookingForOtherMeleeTargetsWhenAttackingBase && IsAttackingMeleeTarget
                && activeTarget != null && unit != activeTarget && UnitsManager.IsBase(activeTarget.CreatureType))
            {
                extraMoveXUsed = 0f; // Do not switch melee target from base by default, if in such conditions 
            }
            else
            {
                extraMoveXUsed = extraMoveX;
            }
            if (!IsTargetInMeleeZone(unit, extraMoveXUsed))
            {
                continue;
            }

            int currentPriority = prioritySelector(unit, activeTarget);
            // The comparison is strict, so on a tie the unit met first in enumeration order wins.
            // The method returns null when no unit is in the zone.
            if (currentPriority > candidatePriority)
            {
                candidatePriority = currentPriority;
                result = unit;
            }
        }

        return result;
    }

    public ICommonBehaviour GetMeleeTarget(ICommonBehaviour activeTarget, float extraMoveX)
    {
        return GetMeleeTarget(targets, activeTarget, extraMoveX);
    }

    public ICommonBehaviour GetEventBillRandomTarget()
    {
        var attackableTargets = targets.Where(t => !UnitsManager.IsBase(t.CreatureType));
        if (attackableTargets.Any())
        {
            // Random.Range with ints excludes the upper bound, so for 3 targets the index is 0, 1
            // or 2. The query is enumerated again by Any, Count and ElementAt.
            return attackableTargets.ElementAt(Random.Range(0, attackableTargets.Count()));
        }

        return null;
    }

    public ICommonBehaviour GetRandomTargetForLeftTeamBillMinigun()
    {
        var attackableTargets = targets.Where(t => !UnitsManager.IsBase(t.CreatureType));
        // This also keeps only units left of the barricade.
        attackableTargets = attackableTargets.Where(t => t.XZ.x < GameController.BarricadePosition.x);
        if (attackableTargets.Any())
        {
            return attackableTargets.ElementAt(Random.Range(0, attackableTargets.Count()));
        }

        return null;
    }

    public bool CanMeleeAoeAttackTarget(ICommonBehaviour target)
    {
        return target.Type != UnitType.Base
            && target.Type != UnitType.Support
            ;
    }

    public void GetMeleeAoeTargets(List<ICommonBehaviour> listToFill)
    {
        listToFill.Clear();
        foreach (var target in targets)
        {
            if (!IsTargetInMeleeZone(target, 0))
            {
                continue;
            }
            if (!CanMeleeAoeAttackTarget(target))
            {
                continue;
            }

            listToFill.Add(target);
        }
    }

    /// <summary>
    /// The base scores lowest, at 1. The active target gets one point more than its class, so it
    /// wins ties inside its class but never beats a higher class. An active non-priority unit (3)
    /// loses to a new priority unit (4).
    /// </summary>
    int GetMeleeTargetPriorityForHumanAttacker(ICommonBehaviour target, ICommonBehaviour activeTarget)
    {
        UnitType unitType = target.Type;
        switch (unitType)
        {
            case UnitType.Base:
                return 1;
            default:
                var type = target.CreatureType;
                if (targetingInfo.PriorityTargets.Contains(type))
                {
                    return target == activeTarget ? 5 : 4;
                }
                else
                {
                    return target == activeTarget ? 3 : 2;
                }
        }
    }

    /// <summary>
    /// For zombies, support units (6) and bases (5) outrank every creature, whatever the current
    /// target is.
    /// </summary>
    int GetMeleeTargetPriorityForZombieAttacker(ICommonBehaviour target, ICommonBehaviour activeTarget)
    {
        UnitType unitType = target.Type;
        switch (unitType)
        {
            case UnitType.Support:
                return 6;
            case UnitType.Base:
                return 5;
            default:
                var type = target.CreatureType;
                if (targetingInfo.PriorityTargets.Contains(type))
                {
                    return target == activeTarget ? 4 : 3;
                }
                else
                {
                    return target == activeTarget ? 2 : 1;
                }
        }
    }

    bool IsValidDistantTarget(ICommonBehaviour target, Vector2 targetXZFront, Func<ICommonBehaviour, bool> filter)
    {
        // With FindsTargetsEverywhere set, only the caller's filter applies.
        if (!FindsTargetsEverywhere)
        {
            if (!IsTargetInFront(target))
            {
                return false;
            }
            if (!IsPointInVisRadius(targetXZFront.x, targetingInfo.VisRadius))
            {
                return false;
            }
        }

        if (!filter(target))
        {
            return false;
        }

        return true;
    }

    bool IsTargetInFront(ICommonBehaviour target)
    {
        // The product is positive only for targets strictly ahead, so a target at the same x
        // counts as not in front.
        return MoveDirectionX * (target.XZ.x - owner.XZ.x) > 0;
    }

    Vector2 GetTargetFrontPoint(ICommonBehaviour target)
    {
        Vector2 frontPoint = target.XZ;
        // This moves from the center half a width back toward the owner. Moving right with center
        // 100 and width 40 gives a front of 80.
        frontPoint.x -= target.Width / 2 * MoveDirectionX;
        return frontPoint;
    }

    bool IsPointInVisRadius(float x, int visRadius)
    {
        // This checks only the far limit. Points behind the owner are rejected earlier by
        // IsTargetInFront.
        return (x - owner.XZ.x) * MoveDirectionX <= visRadius;
    }

    public ICommonBehaviour FindTargetForManualBillShoot(Func<ICommonBehaviour, bool> filter, Vector2 touchWorldXZ)
    {
        ICommonBehaviour result = null;
        float bestDistance = float.MaxValue;
        foreach (var target in targets)
        {
            Vector2 pointXZ = GetTargetFrontPoint(target);
            if (!IsValidDistantTarget(target, pointXZ, filter))
            {
                continue;
            }
            // Distance is measured from the target's center, not from the front point used to
            // validate it. It is compared squared with the squared tap radius, so a radius of 30
            // allows 900.
            float dist = (target.XZ - touchWorldXZ).sqrMagnitude;
            if (dist < bestDistance)
            {
                bestDistance = dist;
                result = target;
            }
        }

        if (result == null)
        {
            return null;
        }

        int tapDist = BattleParams.Instance.BillManualShootTapRadius;
        if (bestDistance > tapDist * tapDist)
        {
            return null;
        }

        return result;
    }

    public ICommonBehaviour FindBestDistTargetForHumanAttacker(Func<ICommonBehaviour, bool> filter)
    {
        ICommonBehaviour result = null;
        int resultPriority = int.MinValue;
        float bestDistance = float.MaxValue;
        foreach (var target in targets)
        {
            Vector2 pointXZ = GetTargetFrontPoint(target);
            if (!IsValidDistantTarget(target, pointXZ, filter))
            {
                continue;
            }

            int priority = GetDistTargetPriorityForHumanAttacker(target);
            if (priority < resultPriority)
            {
                continue;
            }
            // A higher priority resets the best distance, so the nearest unit is chosen only
            // within the top priority.
            if (priority > resultPriority)
            {
                resultPriority = priority;
                bestDistance = float.MaxValue;
            }
            float dist = (pointXZ - owner.XZ).sqrMagnitude;
            if (dist < bestDistance)
            {
                bestDistance = dist;
                result = target;
            }
        }

        return result;
    }

    public ICommonBehaviour FindBestDistTargetForRangedHumanAttacker(ICommonBehaviour currentTarget, Func<ICommonBehaviour, bool> filter)
    {
        //NOTE: the code looks like we return nearest target, but we return nearest target with maximal priority

        if (currentTarget == null)
        {
            return FindBestDistTargetForHumanAttacker(filter);
        }
        ICommonBehaviour result = null;
        int resultPriority = int.MinValue;
        float bestDistance = float.MaxValue;
        bool currentTargetInTargets = false;
        foreach (var target in targets)
        {
            Vector2 pointXZ = GetTargetFrontPoint(target);
            if (!IsValidDistantTarget(target, pointXZ, filter))
            {
                continue;
            }

            int priority = GetDistTargetPriorityForHumanAttacker(target);
            if (priority < resultPriority)
            {
                continue;
            }

            if (target == currentTarget)
            {
                currentTargetInTargets = true;
            }

            if (priority > resultPriority)
            {
                resultPriority = priority;
                bestDistance = float.MaxValue;
            }
            float dist = (pointXZ - owner.XZ).sqrMagnitude;
            if (dist < bestDistance)
            {
                bestDistance = dist;
                result = target;
            }
        }
        

        // The flag is true whenever the current target passed validation, because a unit with the
        // final top priority can't be skipped. The current target is kept if its front point is
        // less than 12 farther than the best. With a best of 50 and the current target at 60, the
        // gap is 10, so the current target is kept.
        if (result != currentTarget && currentTargetInTargets)
        {
            int currentTargetPriority = GetDistTargetPriorityForHumanAttacker(currentTarget);
            if (currentTargetPriority == resultPriority)
            {
                float currentTargetDist = (GetTargetFrontPoint(currentTarget) - owner.XZ).magnitude;
                // bestDistance holds a squared value, so it is square-rooted before it is compared
                // with the unsquared current distance.
                float minDist = (float)Math.Sqrt(bestDistance);

                float nearDistDeltaForSwitchingOnCurrent = currentTargetDist - minDist;
                if (nearDistDeltaForSwitchingOnCurrent < 12f)
                {
                    result = currentTarget;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// This uses the targets passed as a parameter, not the field. If the zombie's x lies inside a
    /// target's span, that target is returned at once with a random direction. Otherwise the
    /// nearest edge wins: x 0 with Left 10 and Right 30 gives distance 10 and direction 1. An empty
    /// sequence returns null with direction 1.
    /// </summary>
    public ICommonBehaviour FindNearestTargetForNeutralZombieAttacker(CommonUnitBehaviour zombie, IEnumerable<ICommonBehaviour> targets, out int directionToTarget)
    {
        ICommonBehaviour result = null;
        directionToTarget = 1;
        float bestDist = float.MaxValue;
        foreach (var target in targets)
        {
            float ownerLeft = zombie.XZ.x;
            if (target.Left <= ownerLeft && ownerLeft <= target.Right)
            {
                directionToTarget = Random.Range(0, 2) == 0 ? 1 : -1;
                return target;
            }

            float dist = target.Left - ownerLeft;
            if (Math.Abs(dist) < bestDist)
            {
                bestDist = Math.Abs(dist);
                directionToTarget = Math.Sign(dist);
                result = target;
            }
            dist = target.Right - ownerLeft;
            if (Math.Abs(dist) < bestDist)
            {
                bestDist = Math.Abs(dist);
                directionToTarget = Math.Sign(dist);
                result = target;
            }
        }

        return result;
    }

    /// <summary>
    /// The base scores 1, priority types 3 and all others 2.
    /// </summary>
    int GetDistTargetPriorityForHumanAttacker(ICommonBehaviour target)
    {
        var type = target.CreatureType;
        if (UnitsManager.IsBase(type))
        {
            return 1;
        }
        if (IsHighPriorityTarget(target))
        {
            return 3;
        }
        return 2;
    }

    public bool IsHighPriorityTarget(ICommonBehaviour target)
    {
        var type = target.CreatureType;
        if (targetingInfo.PriorityTargets.Contains(type))
        {
            return true;
        }
        return false;
    }

    public bool ChargerHasTargetsOnWay(float chargeDist, bool ignoreBase)
    {
        foreach (var target in targets)
        {
            if (ignoreBase && target.Type == UnitType.Base)
            {
                continue;
            }
            if (target.Type == UnitType.Support)
            {
                continue;
            }

            float targetXDelta = target.XZ.x - owner.XZ.x;
            // Mathf.Sign returns 1 for zero, so a target at exactly the owner's x still counts as
            // ahead here.
            if (Mathf.Sign(MoveDirectionX * targetXDelta) <= 0f)
            {
                continue;
            }
            if (!IsTargetInVerticalMeleeZone(target))
            {
                continue;
            }

            // The charge distance is measured between the two centers.
            if (Mathf.Abs(targetXDelta) <= chargeDist)
            {
                return true;
            }
        }

        return false;
    }

    public bool IsTargetInMeleeZone(ICommonBehaviour target)
    {
        return IsTargetInMeleeZone(target, 0f);
    }

    public bool IsTargetInMeleeZone(ICommonBehaviour target, float reduceZoneByX)
    {
        if(target == null)
        {
            return false;
        }

        const float minZoneRadius = 0.1f;
        // The reduction is capped so a zone of 0.1 remains. MeleeZoneX 28 with a reduction of 40
        // becomes 27.9.
        if (reduceZoneByX > MeleeZoneX - minZoneRadius)
        {
            reduceZoneByX = MeleeZoneX - minZoneRadius;
        }

        float segment1Start;
        float segment1End;
        float segment2Start;
        float segment2End;
        // Moving left, the span from the target's center to its right edge is tested against the
        // zone behind the owner's x. Any other direction, including 0, is treated as moving right
        // and uses the target's left edge to its center.
        if (MoveDirectionX == -1)
        {
            segment1Start = target.XYZ.x;
            segment1End = target.Right;
            segment2Start = owner.XYZ.x - (MeleeZoneX - reduceZoneByX);
            segment2End = owner.XYZ.x;
        }
        else
        {
            segment1Start = target.Left;
            segment1End = target.XYZ.x;
            segment2Start = owner.XYZ.x;
            segment2End = owner.XYZ.x + (MeleeZoneX - reduceZoneByX);
        }
        // A result of zero or more counts as in the zone, so touching segments qualify.
        bool isInMeleeZoneX = UnitMath.GetIntersectionSizeOf2Segments(segment1Start, segment1End, segment2Start, segment2End) >= 0;
        if (isInMeleeZoneX && IsTargetInVerticalMeleeZone(target))
        {
            return true;
        }
        return false;
    }

    public float GetExcessHorizontalMeleeDistance(IBounds target)
    {
        if (MoveDirectionX == -1)
        {
            // Positive values give how far the target reaches into the full zone. Moving right
            // with owner x 100, zone 28 and target left 120 gives 8.
            return target.Right - (owner.XYZ.x - MeleeZoneX);
        }
        else
        {
            return (owner.XYZ.x + MeleeZoneX) - target.Left;
        }
    }

    public bool IsTargetInVerticalMeleeZone(ICommonBehaviour target)
    {
        float segment1Start = target.Front;
        float segment1End = target.Back;
        // The target's front-to-back depth must overlap the owner's depth plus or minus
        // MeleeZoneZ.
        float segment2Start = owner.XYZ.z - MeleeZoneZ;
        float segment2End = owner.XYZ.z + MeleeZoneZ;
        bool isInMeleeZoneZ = UnitMath.GetIntersectionSizeOf2Segments(segment1Start, segment1End, segment2Start, segment2End) >= 0;
        return isInMeleeZoneZ;
    }

    public bool IsEnemyBaseAttacker()
    {
        return targetingInfo.IsEnemyBaseAttacker;
    }

    /// <summary>
    /// An iterator, so filtering happens lazily on each enumeration. It drops support units that
    /// humans ignore and creatures that are invisible to humans.
    /// </summary>
    public IEnumerable<ICommonBehaviour> GetHumanTargets()
    {
        IEnumerable<ICommonBehaviour> otherTeamTargets = GameController.Instance.UnitRegister.GetUnitsForOtherTeam(owner.Team);

        foreach (var target in otherTeamTargets)
        {
            if (UnitsManager.IsSupportUnitIgnoredByHumans(target))
            {
                continue;
            }

            if (UnitsManager.IsUnitInvisibleForHumans(target.CreatureType))
            {
                continue;
            }

            yield return target;
        }
    }
}
