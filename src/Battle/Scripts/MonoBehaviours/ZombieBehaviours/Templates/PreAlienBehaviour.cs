/// <summary>
/// On death it disintegrates, hides its sprite at once and spawns an alien death explosion.
/// </summary>
public class PreAlienBehaviour : ZombieBehaviour {

	protected override void Die() {
		//Generate "body" in explosion
		this.MarkDisintegrated();
		this.BattleUnit.ColorController.InstantHide();
		GameController.Instance.Explosions.SpawnAlienDeathExplosion(this.XYZ);

		base.Die();
	}
}
