/*
 * A witch variant that runs slowly toward its target, switches to a randomized speed 24 times its
 * default when it cries, and plays a target-selected clip until that clip ends. Its attack strikes
 * once and then kills itself. suicideTrigger makes that death disintegrate the body, and no damage
 * text is shown for its own hit.
 */
using System.Collections;

public class KamikazeBehaviour : WitchBehaviour {
	private int clipTargetSelected;
	private bool suicideTrigger;

	/// <summary>
	/// Sets the witch run clips and speeds directly and does not call base.CustomZombieInit.
	/// </summary>
	protected override void CustomZombieInit() {
		this.clipTargetSelected = this.BattleUnit.GetClip(ClipData.HashTargetSelected);

		this.ClipRunSlow = this.BattleUnit.GetClip(ClipData.HashMove);
		this.ClipRunFast = this.BattleUnit.GetClip(ClipData.HashMove2);

		this.SpeedSlowPPS = UnitRandomizer.GetRandomizedMoveSpeed(this.Creature.Speed.DefaultSpeed, false);
		// For example, a default speed of 2 gives a fast base of 48 before randomization.
		this.SpeedFastPPS = UnitRandomizer.GetRandomizedMoveSpeed(this.Creature.Speed.DefaultSpeed * 24, false);

		this.BattleUnit.SpriteScale = new UnityEngine.Vector3(this.Targeter.MoveDirectionX, 1, 1);

		this.Slow();
		this.BattleUnit.PlayClip(this.ClipRunSlow, null);

		this.IgnoreRunToBase = false;
		this.CanWalk = true; //Force walk speed setting
	}

	protected override void Cry() {
		this.IsRunningFast = true;
		this.Creature.Speed.SetCustomSpeed(this.SpeedFastPPS);
	}

	protected override IEnumerator CoAttack() {
		this.IsNextAttackCritical = this.Creature.MeleeDamage.CheckIfCritical();
		this.Attack(this.IsNextAttackCritical);

		// Set before the self-kill so Die can tell a suicide from other deaths.
		this.suicideTrigger = true;
		this.MakeFatalDamage(this); //Die after every attack
		yield break;
	}

	protected override void Die() {
		if (this.suicideTrigger) {
			this.MarkDisintegrated();
		}
		base.Die();
	}

	protected override IEnumerator CoTargetFound() {
		if (this.IsDead) {
			yield break;
		}

		SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayKamikazeCharge(this.BattleUnit.AudioSource));
		this.BattleUnit.PlayClip(this.clipTargetSelected);
		do {
			yield return WaitFor.FixedUpdate;
		} while (this.IsDead == false && this.BattleUnit.IsClipEnded == false);
	}

	protected override void SpawnDamageText(int dmg, DamageType dmgType, bool isCritical, ICommonBehaviour dealer) {
		if (dealer as KamikazeBehaviour == this) {
			return;
		}

		base.SpawnDamageText(dmg, dmgType, isCritical, dealer);
	}
}
