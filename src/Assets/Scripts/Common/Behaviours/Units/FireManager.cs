/*
 * MakeRepeatDamage creates or refreshes one burn record per target. A coroutine started in the
 * constructor checks all records each fixed step and deals fire damage through AttackManager when
 * a record's tick time has come. Each refresh resets the count to three ticks and keeps the higher
 * damage, so a target burns for three intervals after its last ignition. A record is dropped when
 * its ticks run out, when the target is dead, or on Extinguish, which the unit register's death
 * event also calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Burns units: a burning unit takes fire damage every interval for a few ticks, unless it is put out.
public class FireManager
{
	public static readonly TimeSpan DefaultInterval = TimeSpan.FromSeconds(1);

	private const int BurnTicks = 3;

	private class BurnInfo
	{
		public TimeSpan Interval { get; set; }
		public int Damage { get; set; }
		public int TicksLeft { get; set; }
		public float NextTickTime { get; set; }
		public ICommonBehaviour Employer { get; set; }
		public CreatureTemplate.CreatureType MaterialType { get; set; }
	}

	private readonly Dictionary<ICommonBehaviour, BurnInfo> burning = new Dictionary<ICommonBehaviour, BurnInfo>();
	private readonly List<ICommonBehaviour> ticking = new List<ICommonBehaviour>();

	public FireManager()
	{
		GameController.Instance.UnitRegister.UnitDied += Extinguish;
		GameController.Instance.StartCoroutine(Burning());
	}

	public static bool CanBurnTarget(ICommonBehaviour target)
	{
		// A target can burn only if it is alive, marked as burnable, and has a fire resist below
		// 1.
		return !target.IsDead && target.CanBurn && target.GetResist(DamageType.Fire) < 1f;
	}

	public static Vector3 GetDeadFireOffset(int directionX)
	{
		return new Vector3(directionX * 20f, -20f, 0f);
	}

	public bool IsTargetBurning(ICommonBehaviour target)
	{
		return burning.ContainsKey(target);
	}

	public void MakeRepeatDamage(ICommonBehaviour target, TimeSpan interval, int damage, ICommonBehaviour employer = null,
		CreatureTemplate.CreatureType inflammableMaterialType = CreatureTemplate.CreatureType.None)
	{
		if (damage <= 0 || !CanBurnTarget(target))
		{
			return;
		}

		BurnInfo info;
		if (!burning.TryGetValue(target, out info))
		{
			// The first tick comes one interval after the first ignition; refreshing a target that
			// is already burning keeps its scheduled tick time.
			info = new BurnInfo { NextTickTime = Time.fixedTime + (float)interval.TotalSeconds };
			burning[target] = info;
		}

		info.Interval = interval;
		// A target burning at 5 damage and hit again for 3 stays at 5, with its ticks reset to 3.
		// Employer and material are overwritten by the latest call.
		info.Damage = Mathf.Max(info.Damage, damage);
		info.TicksLeft = BurnTicks;
		info.Employer = employer;
		info.MaterialType = inflammableMaterialType;
	}

	public void Extinguish(ICommonBehaviour target)
	{
		burning.Remove(target);
	}

	private IEnumerator Burning()
	{
		while (true)
		{
			yield return WaitFor.FixedUpdate;

			// Due targets are collected first because the loop below removes entries from the
			// dictionary.
			ticking.Clear();
			foreach (var pair in burning)
			{
				if (pair.Value.NextTickTime <= Time.fixedTime)
				{
					ticking.Add(pair.Key);
				}
			}

			foreach (var target in ticking)
			{
				BurnInfo info;
				if (!burning.TryGetValue(target, out info))
				{
					continue;
				}

				// The tick is counted before damage is dealt. A fresh record therefore hits three
				// times, and the third hit also removes it.
				if (target.IsDead || --info.TicksLeft <= 0)
				{
					burning.Remove(target);
				}
				else
				{
					info.NextTickTime += (float)info.Interval.TotalSeconds;
				}

				if (target.IsDead)
				{
					continue;
				}

				var materialType = info.MaterialType;
				var unit = target as CommonUnitBehaviour;
				// The hit direction is the negated spawn look direction for units, and 1 for any
				// other target.
				int dirX = unit != null ? -unit.SpawnLookDirectionX : 1;
				AttackManager.DoAttack(info.Employer, target, info.Damage, DamageType.Fire, dirX, options =>
				{
					options[AttackOption.PlaySound] = false;
					if (materialType != CreatureTemplate.CreatureType.None)
					{
						options[AttackOption.DealerUnitId] = materialType;
					}
				});
			}
		}
	}
}
