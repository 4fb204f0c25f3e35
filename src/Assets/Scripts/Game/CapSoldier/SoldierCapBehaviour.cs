/*
 * Adds a chance-based special to a ranged human. When its target changes, it rolls
 * SpecialActionProbability. If the roll passes and some living teammate other than itself has no
 * randomizer bonus, it shows a speech balloon and plays the special clip instead of the base wait.
 * The clip's event then gives the Elite bonus to every other human of its team and refreshes their
 * bonus visuals.
 */
using System.Collections;
using System.Linq;

public class SoldierCapBehaviour : HumanRangeBehaviour {

    private int clipSpecial;

    protected override int ClipSpecial {
        // The base clip is cached lazily. A value of 0 means not yet looked up, so a base value of
        // 0 is asked for again on every read.
        get { return this.clipSpecial != 0 ? this.clipSpecial : this.clipSpecial = base.ClipSpecial; }
    }

    protected override IEnumerator CoWaitAfterTargetChangedPart1(ICommonBehaviour newTarget, int clipIdle) {
        if(this.CheckIfSpecialIsAvailable()) {
            return this.CoSpecial();
        }
        return base.CoWaitAfterTargetChangedPart1(newTarget, clipIdle);
    }

    private bool CheckIfSpecialIsAvailable() {
        if(this.Creature.Template.SpecialActionProbability > 0 && this.ClipSpecial == 0) {
            throw new System.Exception("Special clip is missing for unit " + this.CreatureType);
        }

        // Range(0, 100) returns 0..99. A probability of 30 passes on rolls 0..29, which is 30% of
        // the time, and a probability of 0 never passes.
        var hasSpecial = this.ClipSpecial != 0 && UnityEngine.Random.Range(0, 100) < this.Creature.Template.SpecialActionProbability;
        if(!hasSpecial) {
            return false;
        }

        var units = GameController.Instance.UnitRegister.GetUnits(this.Team);
        return units.Any(u => this.IsHumanCanBeBuffed(u));
    }

    private bool IsHumanCanBeBuffed(ICommonBehaviour behaviour) {
        var unit = behaviour as CommonHumanBehaviour;
        if(unit == null || unit.IsDead || unit == this) {
            return false;
        }

        var hasSomeBonus = unit.Randomizer.CurrentBonus != UnitRandomizer.Bonus.None;
        return hasSomeBonus == false;
    }

    private IEnumerator CoSpecial() {
        this.SpawnBalloon(UnitReplics.ReplicType.SoldierCapSpecial);
        return this.CoPlayClipOnce(this.ClipSpecial, this.SpecialEvent);
    }

    private void SpecialEvent() {
        var units = GameController.Instance.UnitRegister.GetUnits(this.Team);
        foreach(var unitBehaviour in units) {
            var unit = unitBehaviour as CommonHumanBehaviour;
            if(unit != null && unit != this) {
                unit.Randomizer.ChangeCurrentBonus(UnitRandomizer.Bonus.Elite);
                unit.Randomizer.UpdateVisualBonusEffect();
            }
        }
    }
}
