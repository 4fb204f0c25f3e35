/*
 * Deals lasting poison damage to human-type units hit by a critical attack from a unit whose
 * template has poison damage. The constructor subscribes to the unit register's attack event and
 * to the game controller's fixed update, and Dispose unsubscribes both. A poisoned unit takes one
 * tick of its stored damage per unit of fixed time until it dies, and is then dropped from the
 * table. Poisoning a unit that is already poisoned neither stacks nor refreshes it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Apply poison damage to unit who was attacked by critical damage
/// </summary>
public class PoisonManager : IDisposable
{
    public const float PoisonInterval = 1f;

    private UnitRegister unitRegister;

    /// <summary>
    /// Maps each poisoned unit to its tick state. Entries leave only when the unit is dead.
    /// </summary>
    private Dictionary<CommonUnitBehaviour, PoisonData> poisonDamagedUnits = new Dictionary<CommonUnitBehaviour, PoisonData>();
    /// <summary>
    /// Holds dead units found during enumeration, because the dictionary cannot be changed while it
    /// is being iterated.
    /// </summary>
    private List<CommonUnitBehaviour> damagedUnitsToRemove = new List<CommonUnitBehaviour>();
    public PoisonManager(UnitRegister unitRegister)
    {
        this.unitRegister = unitRegister;

        GameController.Instance.FixedUpdateEvent += OnFixedUpdate;

        unitRegister.UnitWasAttacked += OnUnitWasAttacked;
    }

    private void OnUnitWasAttacked(ICommonBehaviour dealer, ICommonBehaviour attacked, 
        int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        var isCritical = options.TryGet(AttackOption.Critical, false);

        if (!isCritical)
        {
            return;
        }
        
        var unitWhoDidDamage = dealer as CommonUnitBehaviour;

        if (unitWhoDidDamage == null)
        {
            return;
        }

        MakeRepeatDamage(attacked, unitWhoDidDamage.Creature.Template.PoisonDamage.Value);
    }

    public void MakeRepeatDamage(ICommonBehaviour attacked, int damage)
    {
        if (damage <= 0)
        {
            return;
        }

        var unitAttacked = attacked as CommonUnitBehaviour;
        if (unitAttacked == null)
        {
            return;
        }
        
        // If the target's poison resist cancels the damage to zero, no poison is applied. The
        // stored tick damage is the raw value, not the resisted one.
        var applied = unitAttacked.ApplyResistToDamage(null, DamageType.Poison, damage);
        if (applied == 0)
        {
            return;
        }

        if (!UnitsManager.IsHumanPerson(unitAttacked.CreatureType))
        {
            return;
        }

        if (poisonDamagedUnits.ContainsKey(unitAttacked))
        {
            return;
        }

        unitAttacked.ApplyPoisonEffect();

        var poisonData = new PoisonData()
        {
            NextPoisonTime = Time.fixedTime + PoisonInterval,
            PoisonDamage = damage
        };

        poisonDamagedUnits[unitAttacked] = poisonData;
    }

    private void OnFixedUpdate()
    {
        foreach (var pair in poisonDamagedUnits)
        {
            var damagedUnit = pair.Key;
            var poisonData = pair.Value;

            if (damagedUnit.IsDead)
            {
                damagedUnitsToRemove.Add(damagedUnit);
            }
            else if (poisonData.NextPoisonTime <= Time.fixedTime)
            {
                // PoisonData is a class, so this changes the stored entry without writing to the
                // dictionary during iteration. If fixed time jumps by more than 1, only one tick
                // fires per step, and the rest catch up on later steps.
                poisonData.NextPoisonTime += 1;

                AttackManager.DoAttack(
                    dealer: null, 
                    target: damagedUnit, 
                    damage: poisonData.PoisonDamage, 
                    dmgType: DamageType.Poison, 
                    dmgDirX: -damagedUnit.SpawnLookDirectionX);
            }
        }

        if(damagedUnitsToRemove.Count > 0)
        {
            foreach(var unitToRemove in damagedUnitsToRemove)
            {
                poisonDamagedUnits.Remove(unitToRemove);
            }

            damagedUnitsToRemove.Clear();
        }
    }

    public void Dispose()
    {
        // GameController may already be gone at teardown, so its event is unsubscribed only if it
        // still exists.
        if (GameController.Instance != null)
        {
            GameController.Instance.FixedUpdateEvent -= OnFixedUpdate;
        }

        unitRegister.UnitWasAttacked -= OnUnitWasAttacked;
    }

    class PoisonData
    {
        public int PoisonDamage { get; set; }

        public float NextPoisonTime { get; set; }
    }

}
