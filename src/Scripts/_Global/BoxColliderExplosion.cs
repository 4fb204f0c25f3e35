/*
 * Does all its work inside Init. It resizes the collider if a size is given, then attacks each
 * living unit whose extent overlaps the collider's world bounds in X and Z. It then shows the area
 * as a debug effect and destroys itself.
 */
using System.Linq;
using UnityEngine;

// Damages once the units that its box collider covers: a falling barrel, or a unit landing on the road.
public class BoxColliderExplosion : MonoBehaviour
{
    [SerializeField]
    private BoxCollider explosionCollider;

    public void Init(CreatureTemplate.CreatureType itemId, int damage, Vector3? overrideColliderSize = null, bool damageZombies = true)
    {
        if (overrideColliderSize.HasValue)
            explosionCollider.size = overrideColliderSize.Value;

        Bounds bounds = explosionCollider.bounds;
        // Iterates a snapshot of the register, so the loop does not depend on the unit list
        // staying unchanged while attacks are dealt.
        foreach (var unit in GameController.Instance.UnitRegister.Units.ToList())
        {
            if (unit.IsDead || (!damageZombies && UnitsManager.IsZombie(unit.CreatureType)))
                continue;
            // The overlap test uses the XZ plane only, ignoring height. A unit whose edge just
            // touches the box still counts, because only extents strictly outside are skipped.
            if (unit.Right < bounds.min.x || unit.Left > bounds.max.x || unit.Back < bounds.min.z || unit.Front > bounds.max.z)
                continue;

            // A unit level with the box's centre is pushed to the negative side.
            var direction = unit.XYZ.x > transform.position.x ? 1 : -1;
            var killed = AttackManager.DoAttack(null, unit, damage, DamageType.Melee, direction, o => o[AttackOption.DealerUnitId] = itemId);
            if (killed && itemId == CreatureTemplate.CreatureType.item_barrel && UnitsManager.IsZombie(unit.CreatureType))
                Events.Instance.RaiseZombieKilledByBarrel();
        }

        BattleDebugEffects.Instance.ShowForDropArea(transform.position, GameController.Instance.EffectsParent, true, (int)(bounds.size.x / 2f), Color.green);
        Destroy(gameObject);
    }
}
