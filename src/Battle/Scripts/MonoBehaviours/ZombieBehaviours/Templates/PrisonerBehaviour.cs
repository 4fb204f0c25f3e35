/// <summary>
/// Spawns a small death explosion at its position before normal death handling.
/// </summary>
public class PrisonerBehaviour : ZombieBehaviour {
	protected override void Die() {
		GameController.Instance.Explosions.SpawnSmallDeathExploson(this.XYZ);
		base.Die();
	}
}
