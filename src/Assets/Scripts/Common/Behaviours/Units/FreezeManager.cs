/*
 * Tracks timed freezes per unit, fed by attack events from the unit register, by zone effects and
 * by explicit push and unpush calls. Each source finds or creates one FreezeInfo per target and
 * gives it freeze time or a push. A coroutine started in the constructor advances every record
 * once per fixed step. Dead units and records that report they should be removed go into a shared
 * queue that only the coroutine flushes, at the start of a tick.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FreezeManager
{
	public enum FreezeResult
	{
		None,
		FireExtinguished,
		Frozen
	}

	List<FreezeInfo> freezeInfos;
	List<ICommonBehaviour> disableFreezeOn;

	/// <summary>
	/// GameController.Instance and its UnitRegister must already exist when this is constructed.
	/// </summary>
	public FreezeManager()
	{
		freezeInfos = new List<FreezeInfo>();
		disableFreezeOn = new List<ICommonBehaviour>();

		GameController.Instance.UnitRegister.UnitWasAttacked += OnUnitWasAttacked;
		GameController.Instance.UnitRegister.UnitDied += OnUnitDied;

		GameController.Instance.StartCoroutine(Freezing());
	}

    /// <summary>
    /// Only h_heavyGuard dealers can freeze without a critical hit; a null dealer or any other type
    /// needs one.
    /// </summary>
    private bool NeedCritForFreeze(ICommonBehaviour dealer)
    {
        if (dealer == null)
        {
            return true;
        }
        switch (dealer.CreatureType)
        {
            case CreatureTemplate.CreatureType.h_heavyGuard:
                return false;   
        }
        return true;
    }

    void OnUnitWasAttacked(ICommonBehaviour dealer, ICommonBehaviour attacked, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
	{
		if (NeedCritForFreeze(dealer) && !options.TryGet(AttackOption.Critical, false))
		{
			return;
		}

		if (UnitsManager.IsStandingUnit(attacked))
		{
			return;
		}

		CommonUnitBehaviour unit = attacked as CommonUnitBehaviour;
		if (unit == null || unit.IsDead)
		{
			return;
		}

		if (!unit.CanBeFrozen)
		{
			return;
		}

		CommonUnitBehaviour dealerUnit = dealer as CommonUnitBehaviour;
		if (dealerUnit == null) //ошибка пушки по ящику, пример
		{
			return;
		}

		int dealerFreeze = dealer.GetAttackFreeze(dmgType);
		if (dealerFreeze <= 0)
		{
			return;
		}

		// Attack freeze is in milliseconds: 1500 becomes 1.5 seconds.
		float freezeSeconds = dealerFreeze / 1000f;

		var info = InfoFor(attacked);
		if (info == null)
		{
			info = new FreezeInfo(attacked);
			freezeInfos.Add(info);
		}

		info.ApplyFreezeTime(freezeSeconds);
	}

	/// <summary>
	/// A burning target is extinguished instead of frozen, so one zone hit never does both.
	/// </summary>
	public FreezeResult AddZoneFreeze(ICommonBehaviour attacked, float freezeSeconds)
	{
		if (freezeSeconds <= 0)
		{
			throw new Exception("AddZoneFreeze(). Invalid freeze duration: " + freezeSeconds);
		}

		if (attacked.IsDead)
		{
			return FreezeResult.None;
		}

		if (GameController.Instance.FireManager.IsTargetBurning(attacked))
		{
			GameController.Instance.FireManager.Extinguish(attacked);
			return FreezeResult.FireExtinguished;
		}

		CommonUnitBehaviour unit = attacked as CommonUnitBehaviour;
		if (unit == null)
		{
			return FreezeResult.None;
		}

		if (!unit.CanBeFrozen)
		{
			return FreezeResult.None;
		}

		var info = InfoFor(attacked);
		if (info == null)
		{
			info = new FreezeInfo(attacked);
			freezeInfos.Add(info);
		}

		info.ApplyFreezeTime(freezeSeconds);
		return FreezeResult.Frozen;
	}

	public void PushFreeze(ICommonBehaviour target)
	{
		var info = InfoFor(target);
		if (info == null)
		{
			info = new FreezeInfo(target);
			freezeInfos.Add(info);
		}

		info.PushFreeze();
	}

	/// <summary>
	/// Unlike PushFreeze, this never creates a record for an untracked target.
	/// </summary>
	public void PushUnfreeze(ICommonBehaviour target)
	{
		var info = InfoFor(target);
		if (info == null)
		{
			return;
		}

		info.PushUnfreeze();
	}

	FreezeInfo InfoFor(ICommonBehaviour unit)
	{
		// Reference match by linear search; each creation path checks here first, so a target has
		// at most one record.
		var info = freezeInfos.FirstOrDefault(c => c.Target == unit);
		return info;
	}

	void OnUnitDied(ICommonBehaviour obj)
	{
		if (obj == null)
		{
			Debug.LogWarning("Somebody, who is null, died. This is strange.");
			return;
		}

		// Queued, not removed here, so freezeInfos changes only inside the coroutine.
		if (!disableFreezeOn.Contains(obj))
		{
			disableFreezeOn.Add(obj);
		}
	}

	IEnumerator Freezing()
	{
		while (true)
		{
			var dt = Time.fixedDeltaTime;

			foreach (var info in freezeInfos)
			{
				if (info.ShouldSetAsRemoving() && !disableFreezeOn.Contains(info.Target))
				{
					disableFreezeOn.Add(info.Target);
				}
			}

			// Safe to remove from freezeInfos here because this loop walks the other list.
			foreach (var target in disableFreezeOn)
			{
				var info = InfoFor(target);
				if (info == null)
				{
					continue;
				}

				info.SetAsRemoving();
				freezeInfos.Remove(info);
			}
			disableFreezeOn.Clear();

			foreach (var info in freezeInfos)
			{
				info.TimeUpdate(dt);
			}

			yield return WaitFor.FixedUpdate;
		}
	}
}
