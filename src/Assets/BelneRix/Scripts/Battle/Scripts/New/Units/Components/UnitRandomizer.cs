/*
 * Rolls and applies per-unit stat variation and an optional bonus (Elite or Rage) when a battle
 * unit is created, and remembers what it added so the changes can be undone later. Create decides
 * the bonus and the death-rage payout, then calls Apply once; ChangeCurrentBonus later undoes the
 * tracked agility, aggression, crit and rage-damage changes with Revert before applying them again
 * for the new bonus. UpdateVisualBonusEffect only changes the unit's effects and never touches
 * stats. GiveRageOnDeath pays the stored DeathRage into the left team's resources.
 */
using System;
using UnityEngine;

public class UnitRandomizer
{
    public enum Bonus
    {
        None,
        Elite,
        Rage
    }

    public Bonus CurrentBonus { get; private set; }

    private CommonUnitBehaviour Unit { get; set; }
    private CreatureInstance Creature => Unit.Creature;
    /// <summary>
    /// Rage paid to the left team when this unit dies. It is set only in Create, and stays 0 for
    /// any creature that is not an evil unit.
    /// </summary>
    public int DeathRage { get; private set; }

    /// <summary>
    /// Amounts that Apply added to the creature's stats. Revert subtracts them and then zeroes
    /// them, so each change is undone only once.
    /// </summary>
    private int appliedAgilityModifier;
    private int appliedAggressionModifier;
    private float appliedCritChanceModifier;
    private int appliedRageDamageDelta;

    /// <summary>
    /// Undoes the changes recorded by Apply. Agility and aggression are clamped back into 1..100,
    /// and crit chance into 0..1. Move speed is not touched here, because Apply sets the speed
    /// delta directly each time.
    /// </summary>
    private void Revert()
    {
        Creature.Agility = Mathf.Clamp(Creature.Agility - appliedAgilityModifier, 1, 100);
        Creature.Aggression = Mathf.Clamp(Creature.Aggression - appliedAggressionModifier, 1, 100);
        Creature.MeleeDamage.CritChance = Mathf.Clamp(Creature.MeleeDamage.CritChance - appliedCritChanceModifier, 0f, 1f);
        Creature.MeleeDamage.Value -= appliedRageDamageDelta;
        appliedAgilityModifier = 0;
        appliedAggressionModifier = 0;
        appliedCritChanceModifier = 0f;
        appliedRageDamageDelta = 0;
    }

    private void Apply()
    {
        // Rage units count as elite too, so both bonus types get the fixed +5 agility, +5
        // aggression and +20% speed instead of a random roll.
        bool isElite = CurrentBonus != Bonus.None;
        Creature.Speed.SetRandomSpeedDelta(GetRandomizedMoveSpeedDelta(Creature.Speed.DefaultSpeed, isElite));
        appliedAgilityModifier = GetRandomAgilityModifier(isElite);
        Creature.Agility = Mathf.Clamp(Creature.Agility + appliedAgilityModifier, 1, 100);
        appliedAggressionModifier = GetRandomAggressionModifier(isElite);
        Creature.Aggression = Mathf.Clamp(Creature.Aggression + appliedAggressionModifier, 1, 100);
        float randomCritChanceModifier = 0.0f;
        // Crit variation is rolled only for creatures that already have some crit chance, so a
        // unit with 0 crit chance never gains crit from this roll.
        if (Creature.MeleeDamage.CritChance > 0f)
            randomCritChanceModifier = GetRandomCritChanceModifier(Unit.CreatureType);
        Creature.MeleeDamage.CritChance = Mathf.Clamp(Creature.MeleeDamage.CritChance + randomCritChanceModifier, 0f, 1f);
        appliedCritChanceModifier = randomCritChanceModifier;
        switch (CurrentBonus) {
            case Bonus.None:
                break;
            case Bonus.Elite:
                GameController.Instance.TutorialManager.OnEliteHumanUnitSpawned();
                break;
            case Bonus.Rage:
                // Rage multiplies melee damage by 1.2 and rounds the result. For example, 10
                // becomes 12 (delta 2), and 7 gives 8.4, which rounds to 8 (delta 1). The delta is
                // stored so Revert can subtract exactly that amount.
                int rageDamage = Mathf.RoundToInt((float)Creature.MeleeDamage.Value * 1.2f);
                appliedRageDamageDelta = rageDamage - Creature.MeleeDamage.Value;
                Creature.MeleeDamage.Value = rageDamage;
                break;
            default:
                throw new Exception("Can't apply unit bonus for: " + CurrentBonus);
        }
    }

    /// <summary>
    /// Refreshes the bonus visuals. It first turns off both the rage and the elite effects, then
    /// turns on the one for the current bonus, so repeated calls never stack effects. Dead units
    /// are treated as having no bonus.
    /// </summary>
    public void UpdateVisualBonusEffect() {
        if (Unit == null || Unit.BattleUnit == null) return;
        Unit.BattleUnit.SetBonusRageEffects(false);
        Unit.BattleUnit.StopMoraleIndication(FearAndRageAnimation.AnimationType.Elite);
        var currentBonus = CurrentBonus;
        if (Unit.IsDead) currentBonus = Bonus.None;
        switch (currentBonus) {
            case Bonus.None:
                break;
            case Bonus.Elite:
                Unit.BattleUnit.StartMoraleIndication(FearAndRageAnimation.AnimationType.Elite);
                break;
            case Bonus.Rage:
                Unit.BattleUnit.SetBonusRageEffects(true);
                break;
            default:
                throw new Exception("Can't apply unit bonus for: " + CurrentBonus);
        }
    }

    /// <summary>
    /// Does nothing if the bonus is unchanged. Otherwise the modifiers are rolled again: Revert
    /// removes the old values, and Apply draws fresh random ones for the new bonus.
    /// </summary>
    public void ChangeCurrentBonus(Bonus bonus) {
        if (CurrentBonus == bonus) return;
        Revert();
        CurrentBonus = bonus;
        Apply();
    }

    /// <summary>
    /// Grants DeathRage only outside PvP, when no X-ray special is active, when the payout is
    /// non-zero, and when the killing blow did not come from the right or neutral team.
    /// </summary>
    public void GiveRageOnDeath()
    {
        if (GameController.Settings.Mode == GameController.Mode.PvP) return;

        if (XRayManager.Instance.IsSpecialActive) return;

        if (DeathRage == 0) return;
        
        if (Unit.FatalDamageDealerTeam == UnitTeam.Right || Unit.FatalDamageDealerTeam == UnitTeam.Neutral) return;

        GameController.Instance.LeftTeam.WaterManager.AddResource(WaterManager.Resource.Rage, DeathRage);
        AnimateDeathRage(DeathRage);
    }

    /// <summary>
    /// Shows the floating "+rage" text only for units with the Rage bonus. The rage itself has
    /// already been granted by the caller either way.
    /// </summary>
    void AnimateDeathRage(int rageCount)
    {
        if (CurrentBonus != Bonus.Rage)
            return;

        var fxEarnedResourceText = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxEarnedResourceText);
        // Places the text 10 units back, and raised by half the unit's z plus 30. For example, a
        // unit at z = 20 gets its text 40 units up.
        fxEarnedResourceText.transform.position = Unit.XYZ + Vector3.back * 10 + Vector3.up * (Unit.XYZ.z * 0.5f + 30);
        fxEarnedResourceText.ResourceCount = rageCount;
        fxEarnedResourceText.ResourceType = BattleLoot.InBattleItemType.Rage;
    }

    // getters

    public static int GetRandomAgilityModifier(bool isElite = false)
    {
        if (isElite)
            return 5;

        if (BattleParams.Instance.RandomAgility)
            return UnityEngine.Random.Range(-5, 5);
        
        return 0;
    }

    public static int GetRandomAggressionModifier(bool isElite = false)
    {
        if (isElite)
            return 5;

        if (BattleParams.Instance.RandomAggression)
            return UnityEngine.Random.Range(-5, 5);

        return 0;
    }

    public static float GetRandomizedMoveSpeedDelta(float speed, bool isElite)
    {
        if (isElite)	//  20%
            return speed * 0.2f;

        if (BattleParams.Instance.RandomMoveSpeed)
            return speed * UnityEngine.Random.Range(-0.1f, 0.1f);

        return 0f;
    }

    public static float GetRandomizedMoveSpeed(float speed, bool isElite = false) {
        return speed + GetRandomizedMoveSpeedDelta(speed, isElite);
    }

    protected static float GetRandomCritChanceModifier(CreatureTemplate.CreatureType creature)
    {
        // Only human-person creature types get random crit variation of ±0.1, and only when the
        // RandomCritChance setting is on.
        if (BattleParams.Instance.RandomCritChance && UnitsManager.IsHumanPerson(creature))
            return UnityEngine.Random.Range(-0.1f, 0.1f);

        return 0;
    }

    /// <summary>
    /// Builds the randomizer for a unit and applies it at once. CurrentBonus is assigned directly
    /// instead of through ChangeCurrentBonus, because nothing has been applied yet that would need
    /// reverting.
    /// </summary>
    public static UnitRandomizer Create(CommonUnitBehaviour unit)
    {
        if (unit == null)
            throw new Exception("Failed to create UnitRandomizeController for unit == null");

        UnitRandomizer controller = new UnitRandomizer();
        controller.Unit = unit;
        var deathRage = 0;
        if (UnitsManager.IsHumanPersonOrUnCollectibleHuman(unit.CreatureType)) {
            // Humans become elite only once the barrel tutorial has been passed and no tutorial
            // step is active. Random.Range(0, 100) yields 0..99, so an EliteHumanChance of 25
            // means a 25% chance.
            bool needEliteBonus = TutorialStorage.Instance.IsTutorialPassed("TutorialBarrel") && !(TutorialManager.ActivatedTutorialStepOnAwake is TutorialBarrel) &&
                                  !(TutorialManager.IsTutorialStepInProgress) &&
                                  UnityEngine.Random.Range(0, 100) < BattleParams.Instance.EliteHumanChance;
            if (needEliteBonus && GameController.Settings.Mode != GameController.Mode.PvP) {
                controller.CurrentBonus = Bonus.Elite;
            } else {
                controller.CurrentBonus = Bonus.None;
            }
        } else if (UnitsManager.IsEvilUnit(unit.CreatureType)) {
            // Evil units roll for Rage only if some battle unit was ever rageable, and never for
            // the tutorial zombie.
            bool needRageBonus = UnitsManager.Instance.WasAnyBattleUnitRageable &&
                                 UnityEngine.Random.Range(0, 100) < BattleParams.Instance.BonusZombieRageChance &&
                                 !(unit is TutorialZombieBehaviour);
            if (needRageBonus) {
                controller.CurrentBonus = Bonus.Rage;
            } else {
                controller.CurrentBonus = Bonus.None;
            }
            // The base payout is the template's rage cost, and Rage units add the BonusZombieRage
            // on top of it.
            deathRage = unit.Creature.Template.Cost.Rage;
            if (controller.CurrentBonus == Bonus.Rage) {
                deathRage += BattleParams.Instance.BonusZombieRage;
            }
        }
        controller.DeathRage = deathRage;
        controller.Apply();

        return controller;
    }
}
