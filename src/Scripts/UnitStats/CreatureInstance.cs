// A unit's own stats in a battle: its template with the player's upgrades applied, and what changes while it fights.
public class CreatureInstance
{
    public CreatureInstance(CreatureTemplate template, UnitUpgradeManager.BonusBattle bonus, bool isResurrected = false)
    {
        Template = template;

        Speed = new CreatureSpeed();
        Speed.SetDefaultSpeed(template, bonus);

        MeleeDamage = template.MeleeDamage.Clone();
        MeleeDamage.Value += bonus.MeleeDamage;
        MeleeDamage.CritChance += bonus.MeleeDamageCritChance;

        // A creature whose template has no weapon keeps Weapon null, and its ranged damage bonus
        // is not applied anywhere.
        if (template.Weapon != null)
        {
            Weapon = template.Weapon.Clone();
            Weapon.Damage.Value += bonus.RangedDamage;
        }

        // A resurrected creature starts with no shield; any other creature starts with its
        // template's shield full.
        int shield = isResurrected ? 0 : (int)template.MaxShield;
        // MaxHP is truncated before the health bonus is added, so a MaxHP of 120.7 with a bonus of
        // 10 gives 130.
        HealthPoints = new HealthPoints((int)template.MaxHP + bonus.Health, shield);

        Agility = template.Agility + bonus.Agility;
        // Aggression takes no upgrade bonus, unlike Agility.
        Aggression = template.Aggression;
    }

    public CreatureTemplate Template { get; private set; }
    public CreatureSpeed Speed { get; private set; }
    public Damage MeleeDamage { get; private set; }
    public Weapon Weapon { get; private set; }
    public HealthPoints HealthPoints { get; private set; }
    public int Agility { get; set; }
    public int Aggression { get; set; }
}
