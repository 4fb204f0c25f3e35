// The fighting stats of a unit, saved before a special action changes them and put back after it.
public class UnitState
{
    /// <summary>
    /// These hold the values read by the last Save. Before any Save, Restore writes zeros and
    /// false.
    /// </summary>
    private int agility;
    private int aggression;
    private int meleeDamage;
    private float critChance;
    private float meleeZoneX;
    private bool haveResistForFreezeDebuff;

    /// <summary>
    /// Call this before the special action changes the stats; calling it again overwrites the
    /// earlier snapshot.
    /// </summary>
    public void Save(ZombieBehaviour unit)
    {
        agility = unit.Creature.Agility;
        aggression = unit.Creature.Aggression;
        meleeDamage = unit.Creature.MeleeDamage.Value;
        critChance = unit.Creature.MeleeDamage.CritChance;
        meleeZoneX = unit.Targeter.MeleeZoneX;
        haveResistForFreezeDebuff = unit.HaveResistForFreezeDebuff;
    }

    public void Restore(ZombieBehaviour unit)
    {
        unit.Creature.Agility = agility;
        unit.Creature.Aggression = aggression;
        unit.Creature.MeleeDamage.Value = meleeDamage;
        unit.Creature.MeleeDamage.CritChance = critChance;
        // Speed is not part of the snapshot; Restore just clears any custom speed.
        unit.Creature.Speed.SetCustomSpeed(null);
        unit.Targeter.MeleeZoneX = meleeZoneX;
        unit.HaveResistForFreezeDebuff = haveResistForFreezeDebuff;
    }
}
