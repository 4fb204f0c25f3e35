/*
 * Keeps the set of battle units for each team (left, right, neutral) and turns unit-level events
 * into register-wide ones. RegisterUnit and UnregisterUnit pick the team set from unit.Team and
 * raise team-specific added or removed events. Every added event also hooks the unit's attack,
 * death, freeze and animation events, so subscribers here hear about all registered units. It also
 * records whether a qualifying human unit was ever hired, and it can kill every non-base unit at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UnitRegister
{
    /// <summary>
    /// Set to true by RegisterUnit and never cleared in this class.
    /// </summary>
    public bool HumanUnitHired { get; set; }

    /// <summary>
    /// Each event starts with an empty handler, so it can be invoked without a null check even when
    /// nobody has subscribed.
    /// </summary>
    public event Action<ICommonBehaviour> LeftUnitAdded = a => {};
    public event Action<ICommonBehaviour> LeftUnitRemoved = a => {};

    public event Action<ICommonBehaviour> RightUnitAdded = a => {};
    public event Action<ICommonBehaviour> RightUnitRemoved = a => {};

    public event Action<ICommonBehaviour> NeutralUnitAdded = a => {};
    public event Action<ICommonBehaviour> NeutralUnitRemoved = a => {};

    public event Action<ICommonBehaviour> UnitDied = a => {};
    public event Action<ICommonBehaviour> UnitFreezeChanged = a => {};
    public event Action<ICommonBehaviour> UnitRemoved = a => {};
    public event CommonBehaviour.AnimationChangedDelegate AnimationChanged = (behaviour, animationHash) => {};
    public event WasAttackedDelegate UnitWasAttacked = (a, b, c, d, e, f) => {};

    private readonly HashSet<ICommonBehaviour> leftUnits = new HashSet<ICommonBehaviour>();
    private readonly HashSet<ICommonBehaviour> rightUnits = new HashSet<ICommonBehaviour>();
    private readonly HashSet<ICommonBehaviour> neutralUnits = new HashSet<ICommonBehaviour>();
    private HashSet<MedkitBehaviour> medkits = new HashSet<MedkitBehaviour>();

    /// <summary>
    /// Hooking OnUnitAdded to all three added events means every newly registered unit, on any
    /// team, has its events forwarded.
    /// </summary>
    public UnitRegister()
    {
        LeftUnitAdded += OnUnitAdded;
        RightUnitAdded += OnUnitAdded;
        NeutralUnitAdded += OnUnitAdded;
    }

    public IEnumerable<ICommonBehaviour> LeftUnits => leftUnits;
    public IEnumerable<ICommonBehaviour> RightUnits => rightUnits;
    public IEnumerable<ICommonBehaviour> NeutralUnits => neutralUnits;
    public HashSet<MedkitBehaviour> Medkits => medkits;

    /// <summary>
    /// Yields lazily, in the order left, right, then neutral, straight from the live sets.
    /// </summary>
    public IEnumerable<ICommonBehaviour> Units {
        get {
            foreach (var unit in leftUnits)
                yield return unit;
            foreach (var unit in rightUnits)
                yield return unit;
            foreach (var unit in neutralUnits)
                yield return unit;
        }
    }

    /// <summary>
    /// Base units are skipped. The kills run over a copied list rather than the set itself, so
    /// changes to the set caused by the attacks do not disturb this loop.
    /// </summary>
    private static void KillFightingUnits(HashSet<ICommonBehaviour> set)
    {
        var backingCollection = new List<CommonBehaviour>();
        foreach (var unit in set)
        {
            var behaviour = (CommonBehaviour) unit;
            if (behaviour.Type != UnitType.Base)
                backingCollection.Add(behaviour);
        }

        foreach (var unit in backingCollection)
        {
            if (unit == null) continue;
            if (!unit.IsDead)
                KillUnit(set, unit);
        }
    }

    private static void KillUnit(HashSet<ICommonBehaviour> set, ICommonBehaviour unit)
    {
        if (set.Contains(unit))
        {
            var commonBehaviour = unit as CommonBehaviour;
            if (commonBehaviour != null)
            {
                int dirx = UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1;
                // Deals int.MaxValue melee damage with no dealer and a random facing of -1 or +1,
                // which guarantees the death goes through the normal attack path.
                AttackManager.DoAttack(null, commonBehaviour, int.MaxValue, DamageType.Melee, dirx, null);
            }
        }
        else
        {
            Debug.LogWarning("Unit not found " + unit);
        }
    }

    /// <summary>
    /// Any team other than Left or Right is treated as neutral.
    /// </summary>
    public void RegisterUnit(CommonBehaviour unit)
    {
        if (unit.Team == UnitTeam.Left)
        {
            RegisterLeftTeamUnit(unit);
        }
        else if (unit.Team == UnitTeam.Right)
        {
            RegisterRightTeamUnit(unit);
        }
        else
        {
            RegisterNeutralTeamUnit(unit);
        }

        var isBase = UnitsManager.IsBase(unit.CreatureType);

        // Bases, and barrels that are buff or mission objects, do not count. A human only marks
        // HumanUnitHired if it lacks the SilentKill ability. This check runs even when the unit
        // was already registered.
        if (!isBase && UnitsManager.IsHumanPersonOrItem(unit.CreatureType))
        {
            var barrel = unit as BarrelBehaviour;
            if (barrel != null)
            {
                if (barrel.IsBuffObject || barrel.IsMissionObject)
                {
                    return;
                }
            }

            var silentKillIsAvailable =
                UnitAbilitiesManager.Instance.GetAbilitiesForUnit(unit.Creature.Template)
                    .Any((UnitAbilitiesManager.Ability o) => o.Id == UnitAbilitiesManager.AbilityId.SilentKill);
            if (!silentKillIsAvailable)
                HumanUnitHired = true;
        }
    }

    public void UnregisterUnit(CommonBehaviour unit)
    {
        var unregistered = false;
        if (unit.Team == UnitTeam.Left)
        {
            unregistered = UnregisterLeftTeamUnit(unit);
        }
        else if (unit.Team == UnitTeam.Right)
        {
            unregistered = UnregisterRightTeamUnit(unit);
        }
        else
        {
            unregistered = UnregisterNeutralTeamUnit(unit);
        }

        // UnitRemoved fires only when a set actually held the unit, and it fires after the
        // team-specific removed event.
        if (unregistered)
            UnitRemoved(unit);
    }

    private void RegisterLeftTeamUnit(ICommonBehaviour unit)
    {
        if (RegisterUnit(leftUnits, unit))
            LeftUnitAdded(unit);
    }

    private void RegisterRightTeamUnit(ICommonBehaviour unit)
    {
        if (RegisterUnit(rightUnits, unit))
            RightUnitAdded(unit);
    }

    private void RegisterNeutralTeamUnit(ICommonBehaviour unit)
    {
        if (RegisterUnit(neutralUnits, unit))
            NeutralUnitAdded(unit);
    }

    /// <summary>
    /// Rejects units whose type was never set. It returns false for a duplicate, so the added
    /// events, and the handler hookup in OnUnitAdded, happen only once per unit.
    /// </summary>
    private bool RegisterUnit(HashSet<ICommonBehaviour> set, ICommonBehaviour unit)
    {
        if (unit.Type == UnitType.None)
            throw new InvalidOperationException("UnitType not set");

        return set.Add(unit);
    }

    private bool UnregisterLeftTeamUnit(ICommonBehaviour unit)
    {
        if (leftUnits.Remove(unit))
        {
            LeftUnitRemoved(unit);
            return true;
        }
        return false;
    }

    private bool UnregisterRightTeamUnit(ICommonBehaviour unit)
    {
        if (rightUnits.Remove(unit))
        {
            RightUnitRemoved(unit);
            return true;
        }
        return false;
    }

    private bool UnregisterNeutralTeamUnit(ICommonBehaviour unit)
    {
        if (neutralUnits.Remove(unit))
        {
            NeutralUnitRemoved(unit);
            return true;
        }
        return false;
    }

    private void OnUnitAdded(ICommonBehaviour unit)
    {
        unit.WasAttacked += OnUnitWasAttacked;
        unit.Died += OnUnitDied;
        unit.FreezeEffectChanged += OnUnitFreezeChanged;
        unit.AnimationChanged += OnAnimationChanged;
    }

    private void OnAnimationChanged(ICommonBehaviour behaviour, int animationHash)
    {
        AnimationChanged(behaviour, animationHash);
    }

    private void OnUnitFreezeChanged(ICommonBehaviour unit)
    {
        UnitFreezeChanged(unit);
    }

    private void OnUnitWasAttacked(ICommonBehaviour dealer, ICommonBehaviour attacked, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        UnitWasAttacked(dealer, attacked, damage, dmgType, dmgDirX, options);
    }

    /// <summary>
    /// The disintegrated flag is dropped, because UnitDied carries only the unit.
    /// </summary>
    private void OnUnitDied(ICommonBehaviour unit, bool disintegrated)
    {
        UnitDied(unit);
    }

    public void KillFightingUnits()
    {
        KillFightingUnits(leftUnits);
        KillFightingUnits(rightUnits);
        KillFightingUnits(neutralUnits);
    }

    /// <summary>
    /// Returns the live set rather than a copy, so callers see later additions and removals. Any
    /// other team value falls through to the neutral set.
    /// </summary>
    public IEnumerable<ICommonBehaviour> GetUnits(UnitTeam team)
    {
        if (team == UnitTeam.Left)
            return leftUnits;
        if (team == UnitTeam.Right)
            return rightUnits;
        return neutralUnits;
    }

    /// <summary>
    /// Concatenates the two opposing teams lazily. A team value outside the three known teams
    /// throws.
    /// </summary>
    public IEnumerable<ICommonBehaviour> GetUnitsForOtherTeam(UnitTeam team)
    {
        if (team == UnitTeam.Left)
            return GetUnits(UnitTeam.Right).Concat(GetUnits(UnitTeam.Neutral));
        if (team == UnitTeam.Right)
            return GetUnits(UnitTeam.Left).Concat(GetUnits(UnitTeam.Neutral));
        if (team == UnitTeam.Neutral)
            return GetUnits(UnitTeam.Left).Concat(GetUnits(UnitTeam.Right));

        throw new UnityException();
    }
}
