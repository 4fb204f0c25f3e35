/*
 * A ranged human that, on death, switches to a pistol with an ammo cage of 3 and fires once from
 * its death animation event.
 */
using UnityEngine;

public class SpecopsBehaviour : HumanRangeBehaviour {

    protected override void Die() {
        this.Creature.Weapon.Name = Weapon.WeaponType.Pistol.ToString();
        this.Creature.Weapon.Cage = new AmmoCage(3);
        base.Die();
    }

    protected override void OnDieAnimEvent() {
        base.OnDieAnimEvent();
        this.Fire(true, true);
    }

    protected override Vector3 GetDieAnimationScaleX() {
        return new Vector3(this.Targeter.MoveDirectionX, 1, 1);
    }

}
