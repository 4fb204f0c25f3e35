/*
 * Holds the prefabs of the two damaging explosions for other code to instantiate. It also spawns
 * visual-only blood and alien death effects under the battle's effects parent.
 */
using UnityEngine;

// The battle's explosions: the damaging ones to instantiate, and the bloody ones that only show.
public class Explosions : MonoBehaviour
{
    [SerializeField]
    private DamageExplosion damageExplosion;
    [SerializeField]
    private BoxColliderExplosion boxColliderExplosion;

    public DamageExplosion DamageExplosion => damageExplosion;

    public BoxColliderExplosion BoxColliderExplosion => boxColliderExplosion;

    public void SpawnBloodExplosion(Vector3 xyz)
    {
        Spawn(GameController.Instance.BattleEffects.FxBloodExplosion, xyz);
    }

    public void SpawnSmallDeathExploson(Vector3 xyz)
    {
        Spawn(GameController.Instance.BattleEffects.FxBloodExplosionSmall, xyz);
    }

    public void SpawnAlienDeathExplosion(Vector3 xyz)
    {
        Spawn(GameController.Instance.BattleEffects.FxAlienDeathExplosion, xyz);
    }

    private static void Spawn(FadingBattleFx prefab, Vector3 xyz)
    {
        // The effect is parented with worldPositionStays true, and its world position is then set
        // directly, so the parent's transform does not move it off the given point.
        FadingBattleFx fx = Instantiate(prefab, GameController.Instance.EffectsParent, true);
        fx.transform.position = xyz + new Vector3(0f, ApplySpriteOffsetY.Get(xyz.z), -0.01f);
    }
}
