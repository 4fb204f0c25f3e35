/*
 * A zombie that, when resting, may play a special clip whose animation event pushes and damages
 * enemies ahead of it and spawns a displacement explosion. The targets are those the push manager
 * accepts, and both force and damage fall off linearly with distance from the psy unit. On death
 * it disintegrates into an alien death explosion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class PsyBehaviour : ZombieBehaviour {
	private int clipSpecial;

	protected override void CustomZombieInit() {
		base.CustomZombieInit();

		this.clipSpecial = this.ClipSpecial;
	}

	protected override IEnumerator CoRest() {
		bool needSpecial = UnityEngine.Random.Range(0, 100) < this.Creature.Template.SpecialActionProbability;
		if (needSpecial) {
			return this.CoPlayClipOnce(this.clipSpecial, this.AnimationEvent);
		}
		return base.CoRest();
	}

	protected override void Die() {
		//Generate "body" in explosion
		this.MarkDisintegrated();
		this.BattleUnit.ColorController.InstantHide();
		GameController.Instance.Explosions.SpawnAlienDeathExplosion(this.XYZ);

		base.Die();
	}

	public void ApplyPushByZone(Vector2 center, List<ICommonBehaviour> targets, int maxDamage) {
		float speed = BattleParams.Instance.PsyPushSpeed;
		float force = BattleParams.Instance.PsyPushForce;
		float maxDistance = BattleParams.Instance.PsyMaxPushDistance;
		float maxForce = maxDistance * force;

		foreach (ICommonBehaviour target in targets) {
			// A target exactly at center.x counts as +1; only targets on the side the unit moves
			// toward are hit.
			int signX = target.XZ.x < center.x ? -1 : 1;
			if (signX != Targeter.MoveDirectionX) {
				continue;
			}

			float distance = Vector2.Distance(center, target.XZ);
			float curForce = (maxDistance - distance) * force;
			if (curForce < 3) {
				continue;
			}

			// Example: maxDistance 100, force 0.5 and distance 40 give a curForce of 30 out of a
			// maxForce of 50, so a maxDamage of 20 yields 12. Beyond maxDistance the force is
			// negative and the target is skipped.
			int curDamage = Mathf.RoundToInt((curForce / maxForce) * maxDamage);
			AttackManager.DoAttack(null, target, curDamage, DamageType.Melee, -signX);

			if (target.IsDead == false) {
				// The push time is the force divided by the push speed.
				float time = (curForce / speed);
				GameController.Instance.PushManager.ApplyPushTo(target, curForce, signX, time);
			}
		}
	}

	private void SpawnExplosion(Vector2 center) {
		GameController.Instance.InitDisplacementShader();

		UnitDataScriptableObject asset = GameController.Instance.AssetBundleLoaderUnitData.LoadBundle(this.CreatureType);
		// The prefab is chosen by its name, ignoring case.
		GameObject assetExplosion = asset.Prefabs.Find(p => "FxPsyDisplacementExplosion".Equals(p.name, StringComparison.InvariantCultureIgnoreCase));

		FxPsyDisplacementExplosion explosion = UnityEngine.Object.Instantiate(assetExplosion, GameController.Instance.EffectsParent, false).GetComponent<FxPsyDisplacementExplosion>();
		explosion.transform.position = this.XYZ;

		SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayTelecineticBlast(this.BattleUnit.AudioSource));
	}

	private void AnimationEvent() {
		IEnumerable<ICommonBehaviour> targets = GameController.Instance.UnitRegister.GetUnitsForOtherTeam(this.Team).Where(c => GameController.Instance.PushManager.IsCanApplyPushTo(c));
		this.ApplyPushByZone(this.XZ, targets.ToList(), this.Creature.MeleeDamage.Value);
		this.SpawnExplosion(this.XYZ);
	}
}
