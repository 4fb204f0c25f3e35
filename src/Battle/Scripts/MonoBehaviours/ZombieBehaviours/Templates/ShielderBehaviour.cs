/*
 * A zombie with shield effects on from init that, when resting, may sneeze: a sound plays, the
 * special clip runs, and its animation event calls GiveShields. That restores full shield to every
 * other zombie of its team within ShieldRadius and spawns dust plus ten smoke clouds. Outside
 * production, with debug effects on, eight red crosses mark the radius and then fade away.
 */
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;


using UnityEngine;

public class ShielderBehaviour : ZombieBehaviour {
	private int clipSpecial;

	protected override void CustomZombieInit() {
		base.CustomZombieInit();

		this.BattleUnit.SetShieldEffects(true);

		this.clipSpecial = this.ClipSpecial;
	}

	protected override IEnumerator CoRest() {
		bool needShield = UnityEngine.Random.Range(0, 100) < this.Creature.Template.SpecialActionProbability;
		if (needShield) {
			yield return this.CoSpecial();
		} else {
			yield return base.CoRest();
		}
	}

	private IEnumerator CoSpecial() {
		SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayShielderSneeze(this.BattleUnit.AudioSource));
		yield return this.CoPlayClipOnce(this.clipSpecial, this.GiveShields);
	}

	/// <summary> Special action. Gives shield for other zombies. </summary>
	private void GiveShields() {
		this.SpawnShieldEffects();

		IEnumerable<ICommonBehaviour> units = GameController.Instance.UnitRegister.GetUnits(this.Team);
		foreach (ICommonBehaviour unit in units) {
			if (object.ReferenceEquals(unit, this)) {
				continue; //Not for self
			}

			ZombieBehaviour zombie = unit as ZombieBehaviour;
			if (object.ReferenceEquals(zombie, null)) {
				continue; //Only for zombies
			}

			// The distance is truncated before the comparison, so with a radius of 50 a zombie at
			// 50.9 still qualifies.
			int distance = (int)Vector2.Distance(this.XZ, zombie.XZ);
			if (distance > BattleParams.Instance.ShieldRadius) {
				continue; //Only in radius
			}

			zombie.Creature.HealthPoints.RestoreFullShield();
		}
	}

	private void SpawnShieldEffects() {
		UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxDustExplosion, this.transform.position, Quaternion.identity);

		int radius = BattleParams.Instance.ShieldRadius;
		if (Game.IsProduction == false && Settings.Instance.LocalSave.IsDebugEffectsOn) {
			// 0.707 is about 1/√2, so the diagonal crosses sit on the circle: a radius of 100
			// gives 70.7 on each axis.
			float x707 = (float)radius * 0.707f;

			this.SpawnDebugCross(this.XYZ + new Vector3(radius, 0, 0));
			this.SpawnDebugCross(this.XYZ + new Vector3(-radius, 0, 0));
			this.SpawnDebugCross(this.XYZ + new Vector3(0, 0, radius));
			this.SpawnDebugCross(this.XYZ + new Vector3(0, 0, -radius));
			this.SpawnDebugCross(this.XYZ + new Vector3(+x707, 0, +x707));
			this.SpawnDebugCross(this.XYZ + new Vector3(-x707, 0, -x707));
			this.SpawnDebugCross(this.XYZ + new Vector3(-x707, 0, +x707));
			this.SpawnDebugCross(this.XYZ + new Vector3(+x707, 0, -x707));
		}

		for (int cloudIndex = 0; cloudIndex < 10; ++cloudIndex) {
			ShielderSmoke cloud = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.ShielderSmokePrefab);

			cloud.transform.SetParent(GameController.Instance.EffectsParent, false);
			// Clouds start 12 below the unit; radius / 2 is integer division, so a radius of 25
			// gives 12.
			cloud.transform.localPosition = this.XYZ + new Vector3(0, -12f, 0);
			cloud.Init(radius / 2);
		}
	}

	private void SpawnDebugCross(Vector3 pos) {
		// The height is recomputed from z.
		pos.y = ApplySpriteOffsetY.Get(pos.z);
		SpriteRenderer cross = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.RedCrossPrefab);
		cross.transform.SetParent(GameController.Instance.EffectsParent, false);
		cross.transform.localPosition = pos;

		float fadeTime = 1f;
		float delay = 2f;
		// Each cross waits 2 s, fades out over 1 s and is then destroyed.
		DOTween.ToAlpha(() => cross.color, c => cross.color = c, 0, fadeTime).SetDelay(delay).OnComplete(() => { UnityEngine.Object.Destroy(cross.gameObject); });
	}
}
