/*
 * A zombie that, on resting or before attacking, may start a discharge lasting up to 20 seconds of
 * unfrozen time, during which it glows blue and GetResist returns 1 for ranged damage. The first
 * non-ranged hit while it is not frozen ends the discharge and strikes lightning. That hit also
 * opens a 0.1-second window during which Attacked ignores every hit. When the discharge ends, the
 * glow turns red if the unit holds the Rage bonus and turns off otherwise.
 */
using System.Collections;
using UnityEngine;

public class MegavoltBehaviour : ZombieBehaviour {
	private const float SpecialTime = 20.0f;
	private const float EffectsPause = 0.1f; //Comes from animation frame rate, can be changed
	

	private int clipSpecial;

	private bool isOnSpecial;
	private bool isOnPause;
	

	protected override void CustomZombieInit() {
		base.CustomZombieInit();

		this.clipSpecial = this.BattleUnit.GetClip(ClipData.HashDischarge);
	}

	protected override IEnumerator CoRest() {
		bool needSpecial = UnityEngine.Random.Range(0, 100) < this.Creature.Template.SpecialActionProbability;
		yield return needSpecial ? this.CoSpecial() : base.CoRest();
	}

	protected override IEnumerator CoDoActionBeforeAttack(int clipWait) {
		bool needSpecial = UnityEngine.Random.Range(0, 100) < this.Creature.Template.SpecialActionProbability;
		yield return needSpecial ? this.CoSpecial() : base.CoDoActionBeforeAttack(clipWait);
	}

	private IEnumerator CoSpecial() {
		float timeLeft = MegavoltBehaviour.SpecialTime;

		this.BattleUnit.PlayClip(this.clipSpecial);
		this.BattleUnit.SetGlowEffect(true, BattleUnit.GlowType.Blue);

		this.isOnSpecial = true;
		// Ends on death, on timeout, or when Attacked clears isOnSpecial.
		while (this.IsDead == false && this.isOnSpecial && timeLeft > 0) {
			yield return WaitFor.FixedUpdate;
			// Frozen time is not counted, so 5 s spent frozen stretches the discharge to 25 s.
			if (this.IsFrozen == false) {
				timeLeft -= Time.fixedDeltaTime;
			}
		}
		this.isOnSpecial = false;

		if (this.IsDead) {
			yield break;
		}
		this.BattleUnit.SetGlowEffect(this.Randomizer.CurrentBonus == UnitRandomizer.Bonus.Rage, BattleUnit.GlowType.Red);
	}

	public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options) {
		if (this.isOnPause) {
			return false;
		}

		MegavoltBehaviour megavoltDealer = dealer as MegavoltBehaviour;
		if (megavoltDealer != null && megavoltDealer == this) {
			return false; //Self-attack
		}

		bool attackedBySpecial = (this.isOnSpecial && dmgType != DamageType.Range);
		// A frozen unit takes such hits normally and keeps discharging.
		if (attackedBySpecial && this.IsFrozen == false) {
			this.isOnSpecial = false;
			this.StartCoroutine(this.CoPause(MegavoltBehaviour.EffectsPause));

			GameController.Instance.BattleEffects.FxLightingSpawner.DoLightStikeByUnit(this);

			return false; //Arrows do not hurt in that time
		}
		return base.Attacked(dealer, damage, dmgType, dmgDirX, options);
	}

	public override float GetResist(DamageType dmgType) {
		if (this.isOnSpecial && dmgType == DamageType.Range) {
			return 1f;
		}
		return base.GetResist(dmgType);
	}

	private IEnumerator CoPause(float pause) {
		this.isOnPause = true;

		yield return this.CoInternalPause(pause); //Use that one because coroutine can be stopped by Die()

		this.isOnPause = false;
	}

	private IEnumerator CoInternalPause(float pause) {
		// Measured in fixed time so the pause follows physics steps.
		float endTime = Time.fixedTime + pause;
		while (Time.fixedTime < endTime) {
			yield return WaitFor.FixedUpdate;
		}
	}
}
