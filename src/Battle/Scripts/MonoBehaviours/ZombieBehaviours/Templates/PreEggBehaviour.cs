/*
 * When resting it may, by SpecialActionProbability, play its special clip and then, if still
 * alive, convert into z_egg with 8 passed; otherwise it rests normally.
 */
using System.Collections;

public class PreEggBehaviour : ZombieBehaviour {
	private int clipSpecial;

	protected override void CustomZombieInit() {
		base.CustomZombieInit();

		this.clipSpecial = this.ClipSpecial;
	}

	protected override IEnumerator CoRest() {
		bool needConvert = UnityEngine.Random.Range(0, 100) < this.Creature.Template.SpecialActionProbability;
		if (needConvert) {
			yield return this.CoPlayClipOnce(this.clipSpecial);
			if (this.IsDead == false) {
				this.ConvertTo(CreatureTemplate.CreatureType.z_egg, 8f);
			}
		} else {
			yield return base.CoRest();
		}
	}
}
