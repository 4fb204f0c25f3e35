/*
 * Gives a ranged human a healing special that drops a medkit item in front of it. The check runs
 * on three paths: after a target change, on each idle step, and while moving without a target.
 * Each check rolls SpecialActionProbability and refuses when any medkit is already within
 * HealRadius. It also needs a living, not fully healed unit of its team within HealRadius. On
 * success the special clip plays once, and its event spawns the medkit through a spawner chosen by
 * game mode.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class MedicBehaviour : HumanRangeBehaviour {

    private const float HealRadius = 105f; // Расстояние, на котором он начинает кастовать лечение
    /// <summary>
    /// The radius is squared so distances can be compared with sqrMagnitude without a square root:
    /// 105 * 105 = 11025.
    /// </summary>
    private const float HealRadiusSqr = HealRadius * HealRadius;

    private int clipSpecial;

    protected override int ClipSpecial {
        get { return this.clipSpecial != 0 ? this.clipSpecial : this.clipSpecial = base.ClipSpecial; }
    }

    protected override IEnumerator CoWaitAfterTargetChangedPart1(ICommonBehaviour newTarget, int clipIdle) {
        if(this.CheckIfSpecialIsAvailable()) {
            return this.CoSpecial();
        }
        return base.CoWaitAfterTargetChangedPart1(newTarget, clipIdle);
    }

    private bool CheckIfSpecialIsAvailable() {
        // A unit that may roll the special but has no special clip fails loudly here, before any
        // roll.
        if(this.Creature.Template.SpecialActionProbability > 0 && this.ClipSpecial == 0) {
            throw new System.Exception("Special clip is missing for unit " + this.CreatureType);
        }

        var hasSpecial = UnityEngine.Random.Range(0, 100) < this.Creature.Template.SpecialActionProbability;
        if(!hasSpecial) {
            return false;
        }

        // Нельзя кастовать, если рядом есть аптечка
        foreach(var medkit in GameController.Instance.UnitRegister.Medkits) {
            if(medkit != null) {
                if((this.XZ - medkit.XZ).sqrMagnitude <= HealRadiusSqr) {
                    return false;
                }
            }
        }

        var units = GameController.Instance.UnitRegister.GetUnits(this.Team);
        return units.Any(u => this.CanHealUnit(u));
    }

    private bool CanHealUnit(ICommonBehaviour behaviour) {
        var unit = behaviour as CommonUnitBehaviour;
        if(unit == null || unit.IsDead) {
            return false;
        }

        var isMaxHealth = unit.Creature.HealthPoints.IsMax;
        if(isMaxHealth) {
            return false;
        }

        // Example: a unit 60 and 80 apart on the two axes gives 3600 + 6400 = 10000, which is at
        // most 11025, so it is in range. At 80 and 80 the result is 12800, so it is out of range.
        var distance = this.XZ - unit.XZ;
        var distanceSqr = distance.sqrMagnitude;
        return distanceSqr <= HealRadiusSqr;
    }

    private IEnumerator CoSpecial() {
        return this.CoPlayClipOnce(this.ClipSpecial, this.SpecialEvent);
    }

    protected override IEnumerator CoIdleForOneFixedUpdate() {
        if(this.CheckIfSpecialIsAvailable()) {
            return this.CoSpecial();
        }
        return base.CoIdleForOneFixedUpdate();
    }

    protected override IEnumerator CoMoveWithoutTarget() {
        if(this.CheckIfSpecialIsAvailable()) {
            return this.CoSpecial();
        }
        return base.CoMoveWithoutTarget();
    }

    // Кастует аптечку перед собой
    private void SpecialEvent() {
        // The medkit is placed 40 times MoveDirectionX along x and 3 along z from the medic.
        var delta = new Vector3(40 * this.Targeter.MoveDirectionX, 0, 3);

        // In PvP the medic's own team spawner, cast to ZombieSpawner, creates the item. Other
        // modes use the HumanSpawner instance.
        if(GameController.Settings.Mode == GameController.Mode.PvP) {
            if(this.Team == UnitTeam.Left) {
                var spawner = (ZombieSpawner)GameController.Instance.LeftTeam.Spawner;
                spawner.SpawnAction(CreatureTemplate.CreatureType.item_medkit, this.XYZ + delta, true);
            } else {
                var spawner = (ZombieSpawner)GameController.Instance.RightTeam.Spawner;
                spawner.SpawnAction(CreatureTemplate.CreatureType.item_medkit, this.XYZ + delta, true);
            }
        } else {
            HumanSpawner.Instance.SpawnAction(CreatureTemplate.CreatureType.item_medkit, this.XYZ + delta, true);
        }
    }

    /// <summary>
    /// In the editor, a yellow cross shows HealRadius along x and z, and a red line spans 20 units
    /// either way on z.
    /// </summary>
    protected override void OnDrawGizmos() {
        base.OnDrawGizmos();

        Gizmos.color = Color.yellow;

        var deltaX = new Vector3(HealRadius, 0, 0);
        var deltaZ = new Vector3(0, 0, HealRadius);

        Gizmos.DrawLine(this.XYZ - deltaX, this.XYZ + deltaX);
        Gizmos.DrawLine(this.XYZ - deltaZ, this.XYZ + deltaZ);

        Gizmos.color = Color.red;

        var deltaZ2 = new Vector3(0, 0, 20);
        Gizmos.DrawLine(this.XYZ - deltaZ2, this.XYZ + deltaZ2);
    }
}
