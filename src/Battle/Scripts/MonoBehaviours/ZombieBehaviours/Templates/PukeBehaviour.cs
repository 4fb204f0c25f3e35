/*
 * When resting it may, by SpecialActionProbability, play its special clip once, and otherwise it
 * rests normally; before attacking it runs this same rest roll instead of the base action.
 */
using System.Collections;

public class PukeBehaviour : ZombieBehaviour {
	private int clipSpecial;

	protected override void CustomZombieInit() {
		base.CustomZombieInit();

		this.clipSpecial = this.ClipSpecial;
	}

	protected override IEnumerator CoRest() {
		bool needPuke = UnityEngine.Random.Range(0, 100) < this.Creature.Template.SpecialActionProbability;
		return needPuke ? this.CoPlayClipOnce(this.clipSpecial) : base.CoRest();
	}

	protected override IEnumerator CoDoActionBeforeAttack(int clipWait) {
		//Delay only
		return this.CoRest();
	}
}
