/*
 * Hits any unit that enters this trigger, unless it is a base or is already disintegrated or dead.
 * The hit is a critical melee attack that passes shields, with no dealer, direction -1, and damage
 * computed per target by CarBumper.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class BanditTruckBumper : MonoBehaviour
{
    void OnTriggerEnter(Collider collider)
    {
        var target = collider.GetComponentInParent<CommonBehaviour>();
        if (target == null)
        {
            return;
        }

        if (target.Type == UnitType.Base)
        {
            return;
        }

        if (target.Disintegrated)
        {
            return;
        }

        if (target.IsDead)
        {
            return;
        }

        var potentialDamage = CarBumper.GetDamageForTarget(target);
        AttackManager.DoAttack(null, target, potentialDamage, DamageType.Melee, -1, c => {
            c[AttackOption.Critical] = true;
            c[AttackOption.DamagePastShield] = true;
        });
    }
}
