/*
 * Pushes units along the x axis when they take damage. The constructor subscribes to the unit
 * register's attack and death events. The attack handler filters by damage type and target, takes
 * the push strength from a creature template, and then calls ApplyPushTo, which animates the move
 * with a DOTween tween. The dictionary holds at most one push tween per unit, and CompletePush
 * releases the unit's push freeze and kills its tween.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class PushManager {
	public enum PushType {
		None,
		Common,
		Critical,
		
	}

	public const float PushTime = 0.1f;
	private Dictionary<ICommonBehaviour, Tweener> tweeners = new Dictionary<ICommonBehaviour, Tweener>();
	private static readonly List<CreatureTemplate.CreatureType> UnPushableUnits = new List<CreatureTemplate.CreatureType>() {
		CreatureTemplate.CreatureType.z_boss
	};

	public PushManager() {
		tweeners.Clear();
		GameController.Instance.UnitRegister.UnitWasAttacked += OnUnitWasAttacked;
		GameController.Instance.UnitRegister.UnitDied += OnUnitDied;
	}

	private bool IsPushableDamageType(DamageType damageType) {
		return damageType == DamageType.Base ||
				damageType == DamageType.Explosion ||
				damageType == DamageType.ImmortalBoss;
	}

	public bool IsCanApplyPushTo(ICommonBehaviour attacked) {
		if(UnitsManager.IsStandingUnit(attacked)) {
			return  false;
		}
		if(UnPushableUnits.Contains(attacked.CreatureType)) {
			return false;
		}
		return true;
	}

	private void OnUnitWasAttacked(ICommonBehaviour dealer, ICommonBehaviour attacked, 
	                               int damage, DamageType dmgType, int dmgDirX, 
	                               AttackOptions options) {
		if(IsPushableDamageType(dmgType) == false) {
			return;
		}

		if(IsCanApplyPushTo(attacked) == false) {
			return;
		}
		//иметь данные о критическом ударе
		var isCrit = options.TryGet<bool>(AttackOption.Critical, false);
		var healerId = options.TryGet<CreatureTemplate.CreatureType>(AttackOption.DealerUnitId, CreatureTemplate.CreatureType.None);
		var basePush = 0;
		var pushType = isCrit ? PushType.Critical : PushType.Common;
		CreatureTemplate.CreatureType unitId = CreatureTemplate.CreatureType.None;
		// When the options carry a dealer unit id that is a human item, that id's template gives
		// the push; otherwise the dealer's own type does, and a null dealer leaves None.
		if (UnitsManager.IsHumanItem(healerId)) {
			unitId = healerId;
		} else {
			if (dealer != null) {
				unitId = dealer.CreatureType;
			}
		}
		var unit = UnitsManager.Instance.GetCreature(unitId);
		if (unit != null) {
			basePush = unit.PushInfo.GetPush(pushType);
		}
		
		// A template push of zero, or no template found, means the target is not moved.
		if(basePush != 0) {
			ApplyPushTo(attacked, basePush, dmgDirX, PushTime);
		}
	}

	private void TryMoveByPush(ICommonBehaviour target, Vector3 delta) {
		Vector3 newPos = target.XYZ + delta;
		if (GameController.Instance.LeftTeam.BattleBus != null) {

			// A step that would land inside the left team's battle bus is dropped, so the unit
			// keeps its position for that step.
			if (GameController.Instance.LeftTeam.BattleBus.IsInsideBus(newPos.x, newPos.z)) {
				return;
			}
		}
		target.XYZ = newPos;
	}
	
	public void ApplyPushTo(ICommonBehaviour unit, float push, int dmgDirX, float pushTime, Ease ease = Ease.Unset) {
		// A dead unit gets no new push; any push still held for it is completed instead.
		if (unit.IsDead) {
			CompletePush(unit);
			return;
		}
		
		CreatureTemplate info = UnitsManager.Instance.GetCreature(unit.CreatureType);
		push = info.PushInfo.ApplyResistTo(push);
		
		// Pushes fully absorbed by resistance stop here, before the unit is frozen.
		if(Mathf.Abs(push) < 0.0001f) {
			return;
		}
		
		GameController.Instance.FreezeManager.PushFreeze(unit);
		
		Vector3 tempPosition = Vector3.zero;
		Vector3 lastPosition = Vector3.zero;
		// The tween drives a local vector from zero to (push * dmgDirX, 0, 0), and each step moves
		// the unit only by the change since the last step; with push 2 and dmgDirX -1, the unit
		// ends up 2 units toward negative x.
		Tweener pushTween =	DOTween.To(() => tempPosition, 
		                                  pos => {TryMoveByPush(unit, pos - lastPosition); lastPosition  = pos; tempPosition = pos;}, 
		                                  new Vector3(push * dmgDirX, 0, 0), 
		                                  pushTime);
		pushTween.SetEase(ease);
		pushTween.OnComplete(() => CompletePush(unit));
		// With auto-kill off, the tween stays stored until CompletePush kills and removes it.
		pushTween.SetAutoKill(false);
		pushTween.SetUpdate(UpdateType.Fixed);
		SetPushTweener(unit, pushTween);
	}

	private void CompletePush(ICommonBehaviour unit) {
		GameController.Instance.FreezeManager.PushUnfreeze(unit);
		DestroyPushTweener(unit);
	}

	public virtual void SetPushTweener(ICommonBehaviour unit, Tweener tweener) {
		// Completing the existing push first keeps Add from throwing on a duplicate key.
		if (tweeners.ContainsKey(unit))
			CompletePush(unit);
		tweeners.Add(unit, tweener);
	}

	public virtual void DestroyPushTweener(ICommonBehaviour unit) {
		Tweener tweener;
		
		if (tweeners.TryGetValue(unit, out tweener)) {
			tweener.Kill();
			tweeners.Remove(unit);
		}
	}

	private void OnUnitDied(ICommonBehaviour unit) {
		CompletePush(unit);
	}
}
