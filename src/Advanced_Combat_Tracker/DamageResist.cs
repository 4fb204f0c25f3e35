/*
 * Keeps per-damage-type resist and anti-resist fractions and turns them into reduced damage.
 * Anti-resist weakens resist before it is applied, and a type never set reads as 0.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamageResist {
	Dictionary<DamageType, float> data = new Dictionary<DamageType, float>();
	Dictionary<DamageType, float> antiResists = new Dictionary<DamageType, float>();

	public DamageResist() {
	}

	/*
	resist and antiResist is a value between 0 and 1:
	0 is no value
	1 is max value (no damage taken)
	*/
	public static int ApplyResistToDamage(DamageType type, int damage, float resist, float antiResist) {
		ThrowUtils.ThrowIfNotBetween(0f, 1f, resist, string.Format("{0}: {1}", "invalid resist value", resist));
		ThrowUtils.ThrowIfNotBetween(0f, 1f, antiResist, string.Format("{0}: {1}", "invalid antiResist value", antiResist));

		// Anti-resist removes a share of resist; for example, resist 0.5 and anti-resist 0.4 give
		// 0.5 - 0.2 = 0.3.
		resist -= resist * antiResist;
		if (resist < 0.0001f) {
			return damage;
		}

		// Damage 100 at resist 0.3 removes 30, leaving 70; any non-negligible resist removes at
		// least 1 point, so damage 1 at resist 0.2 becomes 0.
		int d = Mathf.RoundToInt(damage * resist);
		if (d == 0)
			d = 1;

		damage -= d;
		if (damage < 0)
			damage = 0;

		return damage;
	}

	public void SetResist(DamageType type, float amount) {
		data[type] = amount;
	}

	public void SetAntiResist(DamageType type, float amount) {
		antiResists[type] = amount;
	}

	public float GetResist(DamageType type) {
		float resist = 0f;
		// TryGetValue sets resist to 0 when the type has no entry.
		data.TryGetValue(type, out resist);

		return resist;
	}

	public float GetAntiResist(DamageType type) {
		float antiResist = 0f;
		antiResists.TryGetValue(type, out antiResist);

		return antiResist;
	}
}
