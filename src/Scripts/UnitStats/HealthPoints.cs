/*
 * Tracks HP and a shield, both full at creation. Subtract drains the shield before HP unless
 * pastShield is set. Restore heals HP only, capped at Max. Subtract, Restore and RestoreFullShield
 * raise Changed after they act. Once HP reaches zero, further damage and healing are ignored.
 */
using System;
using UnityEngine;

// Health and shield of a unit or a base; the shield takes damage first unless it is dealt past the shield.
public class HealthPoints
{
    public enum ValueType
    {
        HP,
        Shield
    }

    public event Action Changed = () => { };

    public HealthPoints(int max, int shieldMax = 0)
    {
        Max = max;
        Current = max;
        ShieldMax = shieldMax;
        ShieldCurrent = shieldMax;
    }

    public int Max { get; private set; }
    public int Current { get; private set; }
    public int ShieldMax { get; private set; }
    public int ShieldCurrent { get; private set; }

    public int Total { get { return Current + ShieldCurrent; } }
    public bool IsEmpty { get { return Current <= 0; } }
    public bool IsMax { get { return Current >= Max; } }
    /// <summary>
    /// A Max of zero gives 0 percent rather than a division by zero.
    /// </summary>
    public float CurrentInPercent { get { return Max > 0 ? 100f * Current / Max : 0f; } }

    public void Subtract(int damage, bool pastShield = false)
    {
        // Damage to an emptied pool is dropped, so Changed is not raised again after death. A pool
        // made with max 0 is empty from the start.
        if (damage <= 0 || IsEmpty)
            return;

        if (!pastShield && ShieldCurrent > 0)
        {
            // The shield absorbs up to its current value: shield 5 and damage 12 leave shield 0
            // and take 7 from HP.
            int absorbed = Mathf.Min(ShieldCurrent, damage);
            ShieldCurrent -= absorbed;
            damage -= absorbed;
        }

        Current = Mathf.Max(0, Current - damage);
        Changed();
    }

    public void Restore(int amount)
    {
        if (amount <= 0 || IsEmpty)
            return;

        // Changed is raised even when HP was already at Max and nothing changed.
        Current = Mathf.Min(Max, Current + amount);
        Changed();
    }

    public void RestoreFullShield()
    {
        // Unlike Restore, this refills the shield even when HP is empty.
        if (ShieldCurrent == ShieldMax)
            return;

        ShieldCurrent = ShieldMax;
        Changed();
    }
}

namespace PRILEVIO.Battle.Units.Stats
{
}
