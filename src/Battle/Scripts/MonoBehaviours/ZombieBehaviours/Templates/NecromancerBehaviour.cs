/*
 * A zombie that walks in steps of one move-clip cycle and, when it rests, may play a special clip
 * whose three animation events each trigger a spawn on a NecromancerZone area. The zone is created
 * on the first spawn, parented to the unit and reused afterward. The first event also turns on the
 * special glow and raises dust, and the third turns the glow off. Attacks are replaced by the same
 * rest roll, and once the enemy base is reached in a running battle it stops walking.
 */
using System.Collections;
using UnityEngine;

public class NecromancerBehaviour : ZombieBehaviour {
	private AoeObject spawnZone;

	private int clipSpecial;
	private int eventsCounter;

	protected override void CustomZombieInit() {
		base.CustomZombieInit();

		this.clipSpecial = this.ClipSpecial;
		this.BattleUnit.SetShieldEffects(true);
	}

	protected override IEnumerator CoRest() {
		bool needSpawn = UnityEngine.Random.Range(0, 100) < this.Creature.Template.SpecialActionProbability;
		yield return needSpawn ? this.CoSpawnChildren() : base.CoRest();
	}

	protected override IEnumerator CoAttack() {
		yield return this.CoRest();
	}

	protected override void Die() {
		// Turns the glow off in case death interrupts a spawn cycle.
		this.ToggleSpecialGlow(false);
		base.Die();
	}

	private void AnimationEvent() {
		++this.eventsCounter;
		// Counts above 3 do nothing.
		switch (this.eventsCounter) {
			case 1:
				this.SpawnOneChild();
				this.ToggleSpecialGlow(true);
				this.Dust();
				break;
			case 2:
				this.SpawnOneChild();
				break;
			case 3:
				this.SpawnOneChild();
				this.ToggleSpecialGlow(false);
				break;
		}
	}

	private void Dust() {
		GameController.Instance.AoeTemplates.Spawn(Aoe.Template.SimpleDust, this.XYZ);
	}

	protected override IEnumerator CoMain() {
		if (this.IsDead == false) {
			this.BattleUnit.SpriteScale = new Vector3(this.Targeter.MoveDirectionX, 1, 1);
			this.Randomizer.UpdateVisualBonusEffect();
		}

		while (this.IsDead == false) {
			this.CheckTimelessWhileInMainCoroutine();
			if (this.NeedWalk()) {
				yield return this.CoWalk();
				// After each walk step the unit is destroyed if it has left the battlefield.
				if (this.IsAwayFromBattlefield()) {
					this.Destroy();
					yield break;
				}
			} else {
				yield return this.CoRest();
			}
		}
	}

	protected override IEnumerator CoWalk() {
		this.BattleUnit.PlayClip(this.ClipMove, null);
		do {
			if (this.IsDead) {
				yield break;
			}

			this.UnitMover.MoveForward();
			yield return WaitFor.FixedUpdate;
		} while (this.BattleUnit.IsClipEnded == false);
	}

	protected override bool NeedWalk() {
		bool inBattle = GameController.Instance.BattleState == GameController.BattleStateEnum.InProgress;
		if (inBattle && this.IsEnemyBaseReached) {
			return false; //Stop and spawn childred
		}
		return base.NeedWalk();
	}

	private void SpawnOneChild() {
		if (this.BattleUnit == null) {
			return;
		}

		if (this.spawnZone == null) {
			Vector3 xyz = this.XYZ;
			this.spawnZone = GameController.Instance.AoeTemplates.Spawn(Aoe.Template.NecromancerZone, xyz);
			// The zone keeps its world position while following the unit.
			this.spawnZone.transform.SetParent(this.BattleUnit.transform, true);
		}
		this.spawnZone.RaiseEvent(Aoe.Event.Spawn); //Will be fired once
	}

	private IEnumerator CoSpawnChildren() {
		this.eventsCounter = 0;
		yield return this.CoPlayClipOnce(this.clipSpecial, this.AnimationEvent);
	}
}
