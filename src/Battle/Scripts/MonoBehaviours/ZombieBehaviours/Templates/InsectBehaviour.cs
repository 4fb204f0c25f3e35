/*
 * A zombie that, when it rests, may leap onto an enemy ranged unit standing outside that unit's
 * base at an XZ distance strictly between 100 and 300. JumpToRangeEnemy takes it out of the unit
 * register, disables its collider, hides its health bar and clears its bonus. It also sets
 * nowJumping, which blocks damage, freezing and burning. While the special clip plays,
 * OnAnimationEvent counts events: the first samples the target's position, the second lands the
 * insect ahead of the target's motion, and the third spawns a damaging explosion. When the clip
 * ends, a surviving insect is registered again and gets its collider, bar and bonus back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class InsectBehaviour : ZombieBehaviour {
	private enum InsectEvents {
		None = 0,
		TrackEnemy = 1,
		Teleport = 2,
		Explosion = 3,
	}
	
	/// <summary>
	/// The bounds are compared as squares against sqrMagnitude, so no square root is needed: a
	/// target 200 away gives 40000, which lies inside 10000..90000.
	/// </summary>
	private const float MinRadiusJump = 100.0f;
	private const float MinRadiusJumpSqr = MinRadiusJump * MinRadiusJump;

	private const float MaxRadiusJump = 300.0f;
	private const float MaxRadiusJumpSqr = MaxRadiusJump * MaxRadiusJump;

	private const int TrackingFrames = 2;
	private const int LandingFrames = 4;
	private const float LandingDurationScale = 2;

	/// <summary>
	/// Multiplied by the target's MoveDirectionX, so the landing point leads the target by 20 in
	/// the direction it faces.
	/// </summary>
	private const float LandingFrontOffset = 20.0f;
	private const float LandingOffsetZ = -5.0f;

	/// <summary>
	/// Caps the total X offset from the target when landing, in either direction.
	/// </summary>
	private const float MaxLandingDX = 30.0f;

	private int clipSpecial;

	private bool nowJumping;
	private CommonUnitBehaviour targetUnit;
	/// <summary>
	/// The target's position at jump start; the landing falls back to it when the target is gone by
	/// the teleport event.
	/// </summary>
	private Vector3 jumpingSavedXYZ;
	/// <summary>
	/// The target's position at the first animation event, used to estimate how far the target
	/// moves before the landing.
	/// </summary>
	private Vector3 trackEnemyXYZ;

	private int eventsCounter;

	public override bool CanBeFrozen {
		get {
			return !this.nowJumping;
		}
	}

	public override bool CanBurn
	{
		get
		{
			return !this.nowJumping;
		}
	}

	public InsectBehaviour() {

	}

	protected override void CustomZombieInit() {
		base.CustomZombieInit();

		this.clipSpecial = this.ClipSpecial;
	}

	public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options) {
		if (this.nowJumping) {
			return false;
		}

		return base.Attacked(dealer, damage, dmgType, dmgDirX, options);
	}

	protected override IEnumerator CoRest() {
		// Random.Range with ints excludes 100, so a probability of 30 succeeds on rolls 0..29, a
		// 30% chance.
		bool needAttack = UnityEngine.Random.Range(0, 100) < this.Creature.Template.SpecialActionProbability;
		if (needAttack) {
			IEnumerable<ICommonBehaviour> targets = GameController.Instance.UnitRegister.GetUnitsForOtherTeam(this.Team);
			List<ICommonBehaviour> targetsInRadius = targets.Where(u => this.IsTargetToJump(u)).ToList();
			// With no eligible target the rest happens as usual. CoRest has no yield, so this
			// choice is made when CoRest is called.
			if (targetsInRadius.Count < 1) {
				return base.CoRest();
			}
			ICommonBehaviour unitToJump = targetsInRadius[UnityEngine.Random.Range(0, targetsInRadius.Count)];
			// The cast cannot yield null, because IsTargetToJump admits only HumanRangeBehaviour.
			return this.JumpToRangeEnemy(unitToJump as HumanRangeBehaviour);
		}

		return base.CoRest();
	}

	private bool IsTargetToJump(ICommonBehaviour target) {
		HumanRangeBehaviour targetAsRange = target as HumanRangeBehaviour;
		if (targetAsRange == null) {
			return false;
		}

		if (PositionChecker.IsPointInsideBase(targetAsRange.Team, targetAsRange.XYZ)) {
			return false;
		}

		float distanceSqr = (this.XZ - targetAsRange.XZ).sqrMagnitude;
		// The strict comparisons exclude targets at exactly 100 or 300.
		bool inRange = InsectBehaviour.MinRadiusJumpSqr < distanceSqr && distanceSqr < InsectBehaviour.MaxRadiusJumpSqr;
		if (!inRange) {
			return false;
		}

		return true;
	}

	private IEnumerator JumpToRangeEnemy(HumanRangeBehaviour target) {
		//Begin jump
		if (GameController.Instance != null) {
			GameController.Instance.UnitRegister.UnregisterUnit(this);
		}
		this.BattleUnit.CapsuleCollider.enabled = false;
		this.HealthBar.HiddenBySpecial = true;

		// Kept so the bonus cleared for the jump can be put back on landing.
		UnitRandomizer.Bonus restoreBonus = this.Randomizer.CurrentBonus;
		this.Randomizer.ChangeCurrentBonus(UnitRandomizer.Bonus.None);
		this.Randomizer.UpdateVisualBonusEffect();
		
		this.nowJumping = true;
		this.targetUnit = target;
		this.jumpingSavedXYZ = target.XYZ;
		this.trackEnemyXYZ = target.XYZ;
		// Reset so the events of each jump are numbered from 1.
		this.eventsCounter = 0;

		SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayInsectJump(this.BattleUnit.AudioSource));
		yield return this.CoPlayClipOnce(this.clipSpecial, this.OnAnimationEvent);
		
		//End jump
		this.nowJumping = false;
		if (this.IsTargetValid()) {
			this.UnitMover.SetAndLookAtForcedTarget(this.targetUnit);
		}
		this.targetUnit = null; //for "IsTargetValid" checker
		this.jumpingSavedXYZ = Vector3.zero;
		this.trackEnemyXYZ = Vector3.zero;

		// A unit that died during the jump leaves here still unregistered, with its collider off
		// and its bonus not restored.
		if (this.IsDead) {
			yield break;
		}

		if (GameController.Instance != null) {
			GameController.Instance.UnitRegister.RegisterUnit(this);
		}
		this.BattleUnit.CapsuleCollider.enabled = true;
		this.HealthBar.HiddenBySpecial = false;

		this.Randomizer.ChangeCurrentBonus(restoreBonus);
		this.Randomizer.UpdateVisualBonusEffect();
	}

	private void OnAnimationEvent() {
		++this.eventsCounter;

		// The running count is converted to InsectEvents with None as the fallback, so the count
		// alone picks the action.
		InsectBehaviour.InsectEvents eventToRun = EnumUtils.TryParse(this.eventsCounter, InsectBehaviour.InsectEvents.None);
		switch (eventToRun) {
			case InsectBehaviour.InsectEvents.None:
				break;
			case InsectBehaviour.InsectEvents.TrackEnemy:
				this.EventTrackEnemy();
				break;
			case InsectBehaviour.InsectEvents.Teleport:
				this.EventTeleport();
				break;
			case InsectBehaviour.InsectEvents.Explosion:
				this.EventExplosion();
				break;
			default:
				throw new Exception("Unexpected event: " + eventToRun + "; Counter: " + this.eventsCounter);
		}
	}

	private bool IsTargetValid() {
		return this.targetUnit != null && this.targetUnit.IsDead == false;
	}

	/// <summary>
	/// If the target is gone, trackEnemyXYZ keeps the jump-start position.
	/// </summary>
	private void EventTrackEnemy() {
		if (this.IsTargetValid()) {
			this.trackEnemyXYZ = this.targetUnit.XYZ;
		}
	}

	private void EventTeleport() {
		if (this.IsTargetValid()) {
			float dx0Distance = this.targetUnit.XYZ.x - this.trackEnemyXYZ.x; //On previous event (two frames ago)
			// Doubling extrapolates the observed drift. Example: the target was sampled at x 500
			// and is now at 510, facing +1. That gives dx 20, plus a front offset of 20, for 40,
			// which is clamped to 30. The insect lands at x 540, with z 5 below the target's, then
			// clamped to the road.
			float dx = dx0Distance * 2;

			float dxFrontOffset = this.targetUnit.Targeter.MoveDirectionX * LandingFrontOffset;
			
			float centerOffset = dx + dxFrontOffset;
			centerOffset = Mathf.Clamp(centerOffset, -MaxLandingDX, +MaxLandingDX);
			Vector3 landingXYZ = this.targetUnit.XYZ + new Vector3(centerOffset, 0, LandingOffsetZ);
			float newZ = ZombieSpawner.ClampRoadZ(landingXYZ.z);
			landingXYZ = new Vector3(landingXYZ.x, landingXYZ.y, newZ);
			this.XYZ = landingXYZ;
		} else {
			// With no live target the insect lands where the target stood at jump start.
			this.XYZ = this.jumpingSavedXYZ;
		}
	}

	private void EventExplosion() {
		UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxDustExplosion, this.transform.position, Quaternion.identity);

		BoxColliderExplosion explosion = UnityEngine.Object.Instantiate(GameController.Instance.Explosions.BoxColliderExplosion, this.transform.position, Quaternion.identity);
		int damage = BattleParams.Instance.InsectJumpDamage;
		Vector3 colliderSize = BattleParams.Instance.InsectJumpColliderSize;
		// Damage and box size come from BattleParams, and the explosion is tagged with this
		// creature's type.
		explosion.Init(this.CreatureType, damage, colliderSize, false);

		SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayInsectFall(this.BattleUnit.AudioSource));
	}

	protected override void PlayDeathSound() {
		SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayInsectDeath());
	}
}
