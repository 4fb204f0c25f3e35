/*
 * Every half second of fixed time, gathers the living units that carry morale. For each one it
 * adds up its starting morale and the auras of the others whose reach covers its position. It then
 * switches the morale debuff on or off for each unit whose total has moved across zero. The
 * debuffed set records who has the debuff, so ApplyMoraleDebuff is called only on a change, and
 * units leaving the register are dropped from it. Dispose unsubscribes and stops the loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Morale: each unit starts with its own and gains or loses the auras of the units around it;
// a unit whose morale falls below zero gets the morale debuff until it rises again.
public class MoraleV2Manager : IDisposable
{
    public interface IMoraleEntity
    {
        bool IsTeammatesDebuffer { get; }
        int MoralePosition { get; }
        int MoraleInitial { get; }
        int MoraleAura { get; }
        int MoraleAuraLeft { get; }
        int MoraleAuraRight { get; }

        void ApplyMoraleDebuff(bool applyDebuff);
    }

    private const float UpdateInterval = 0.5f;

    private readonly UnitRegister unitRegister;
    private readonly HashSet<IMoraleEntity> debuffed = new HashSet<IMoraleEntity>();
    private readonly List<KeyValuePair<ICommonBehaviour, IMoraleEntity>> entities = new List<KeyValuePair<ICommonBehaviour, IMoraleEntity>>();
    private readonly Coroutine coroutine;

    public MoraleV2Manager(UnitRegister unitRegister)
    {
        this.unitRegister = unitRegister;
        // Morale is off in PvP. While it is off, needDebuff is false for every unit, so each
        // debuffed unit has its debuff lifted at the next update.
        IsEnabled = GameController.Settings.Mode != GameController.Mode.PvP;
        unitRegister.UnitRemoved += OnUnitRemoved;
        coroutine = GameController.Instance.StartCoroutine(CoUpdate());
    }

    public bool IsEnabled { get; set; }

    public void Dispose()
    {
        unitRegister.UnitRemoved -= OnUnitRemoved;
        if (GameController.Instance != null)
        {
            GameController.Instance.StopCoroutine(coroutine);
        }
    }

    private void OnUnitRemoved(ICommonBehaviour unit)
    {
        // A unit without morale casts to null, and HashSet.Remove simply returns false for it.
        debuffed.Remove(unit as IMoraleEntity);
    }

    private IEnumerator CoUpdate()
    {
        while (true)
        {
            float endTime = Time.fixedTime + UpdateInterval;
            while (Time.fixedTime < endTime)
            {
                yield return WaitFor.FixedUpdate;
            }

            UpdateMorale();
        }
    }

    private void UpdateMorale()
    {
        entities.Clear();
        foreach (var unit in unitRegister.Units)
        {
            var entity = unit as IMoraleEntity;
            if (entity != null && !unit.IsDead)
            {
                entities.Add(new KeyValuePair<ICommonBehaviour, IMoraleEntity>(unit, entity));
            }
        }

        foreach (var pair in entities)
        {
            // Only a total below zero debuffs; exactly zero does not.
            bool needDebuff = IsEnabled && GetMorale(pair.Key, pair.Value) < 0;
            if (needDebuff == debuffed.Contains(pair.Value))
            {
                continue;
            }

            if (needDebuff)
            {
                debuffed.Add(pair.Value);
            }
            else
            {
                debuffed.Remove(pair.Value);
            }

            pair.Value.ApplyMoraleDebuff(needDebuff);
        }
    }

    /// <summary>
    /// Example: a unit at position 5 starts with 2. A teammate at 7 with aura 3, left 2 and right 1
    /// covers positions 5 to 8, so it adds 3. An enemy with aura 4 whose range also covers 5
    /// subtracts 4. The total is 1, so there is no debuff. Both ends of a range count as inside,
    /// and a teammate marked as a debuffer subtracts like an enemy.
    /// </summary>
    private int GetMorale(ICommonBehaviour unit, IMoraleEntity entity)
    {
        int morale = entity.MoraleInitial;
        int position = entity.MoralePosition;
        foreach (var other in entities)
        {
            var source = other.Value;
            if (source == entity || source.MoraleAura == 0)
            {
                continue;
            }

            if (position < source.MoralePosition - source.MoraleAuraLeft || position > source.MoralePosition + source.MoraleAuraRight)
            {
                continue;
            }

            bool isTeammate = other.Key.Team == unit.Team;
            morale += isTeammate && !source.IsTeammatesDebuffer ? source.MoraleAura : -source.MoraleAura;
        }

        return morale;
    }
}
