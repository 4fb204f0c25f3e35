/*
 * A short-lived explosion trigger. Init stores the damage and dealer type, optionally resizes the
 * box collider, starts a self-destruct timer and shows a debug drop area. While the object exists,
 * each collider entering the trigger with a CommonBehaviour in its parents takes one melee attack.
 * The attack pushes the creature away from the barrel and is tagged with the barrel's creature
 * type as dealer.
 */
using System;
using System.Collections;
using UnityEngine;

public class BarrelExplosion : MonoBehaviour
{
    [SerializeField]
    private float explosionTime = 0;
    private int  damageValue = 1;
    private CreatureTemplate.CreatureType itemId;
    private BoxCollider explosionCollider;

    public void Init(CreatureTemplate.CreatureType itemId, int damage, Vector3? overrideColliderSize)
    {
        this.itemId = itemId;

        explosionCollider = gameObject.GetComponent<BoxCollider>();
        damageValue = damage;
        if (overrideColliderSize.HasValue)
            explosionCollider.size = overrideColliderSize.Value;
        StartCoroutine(CoDestroy());
        BattleDebugEffects.Instance.ShowForDropArea(transform.position, GameController.Instance.EffectsParent, true, 0, Color.green);
    }

    private IEnumerator CoDestroy()
    {
        // The timing uses fixed time and fixed-update waits, so the lifetime follows physics
        // steps. With explosionTime 0 the loop is skipped and Destroy is called at once.
        var endTime = Time.fixedTime + explosionTime;

        while (Time.fixedTime < endTime)
            yield return WaitFor.FixedUpdate;

        Destroy(gameObject);
    }

    private void OnTriggerEnter(Collider collider)
    {
        var creature = collider.GetComponentInParent<CommonBehaviour>();
        if (creature != null)
        {
            // The push is +1 when the creature is right of the barrel; otherwise, including
            // exactly level, it is -1.
            var direction = creature.XYZ.x > transform.position.x ? 1 : -1;
            Action<AttackOptions> mods = (o) => o[AttackOption.DealerUnitId] = itemId;
            var isZombie = AttackManager.DoAttack(null, creature, damageValue, DamageType.Melee, direction, mods);
            // The barrel zombie-kill event is raised only when DoAttack returns true and the
            // target's type is a zombie.
            if (isZombie && UnitsManager.IsZombie(creature.CreatureType))
                Events.Instance.RaiseZombieKilledByBarrel();
        }
    }
}
