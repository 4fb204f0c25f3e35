/*
 * Spawns a random damage word from a pooled sprite set each time the linked base reports an
 * attack. The pool is initialised in Awake, before Start subscribes to the base's WasAttacked
 * event, and the handler is removed again on destroy.
 */
using UnityEngine;

public class FxBusDamage : FxDamageWordEffect
{
    [SerializeField]
    private SpriteHolder busDamageSpriteHolder;
    [SerializeField]
    private SpriteRenderer busDamagePrefab;
    [SerializeField]
    private CommonBaseBehaviour baseBehaviour;

    private void Awake()
    {
        Init(busDamageSpriteHolder, busDamagePrefab.gameObject);
    }

    private void Start()
    {
        // With no base assigned, the component only initialises its pool and never spawns anything
        // by itself.
        if (baseBehaviour != null)
        {
            baseBehaviour.WasAttacked += OnBaseAttacked;
        }
    }

    private void OnDestroy()
    {
        if (baseBehaviour != null)
        {
            baseBehaviour.WasAttacked -= OnBaseAttacked;
        }
    }

    private void OnBaseAttacked(ICommonBehaviour dealer, ICommonBehaviour attacked, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        Spawn();
    }
}
