/*
 * Holds one damage instance's type, integer amount and crit chance, lets config values overwrite
 * the amount or chance, and rolls whether a hit is critical; Clone gives an independent copy.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Damage {
    public Damage (DamageType type, int value, float critChance) {
        Type = type;
        Value = value;
        CritChance = critChance;
    }

    public DamageType Type { get; set; }
    public int Value { get; set; }
    public float CritChance { get; set; }

    public Damage Clone() {
        Damage damage = new Damage (Type, Value, CritChance);
        return damage;
    }

    public void LoadConfigDamage(int value) {
        Value = value;
    }

	public void TryLoadConfigDamage(Dictionary<string, object> dict, string key) {
		object value;
		if (dict.TryGetValue (key, out value)) {
			// The boxed value must be a long, or the unboxing cast throws; a missing key leaves
			// Value unchanged.
			Value = (int)(long)value;
		}
	}

    public void LoadConfigCrit(float critChance) {
        CritChance = critChance;
    }

    public bool CheckIfCritical() {
        // A chance of 0.25 crits whenever the roll lands at or below 0.25.
        return CritChance >= UnityEngine.Random.Range(0.0f, 1.0f);
    }
}
