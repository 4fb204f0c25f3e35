/*
 * Works out which abilities a creature template has, and which abilities are shared by every unit
 * a shop bundle unlocks. Each nested Ability subclass pairs a fixed id and type with a predicate
 * over a CreatureTemplate. Some predicates read the template's own data, such as resists, freeze
 * values, push info or weapons. Others only check the unit type against a list, either fixed or
 * built once in the constructor. A lazily created singleton holds one instance of each subclass in
 * a list. GetAbilitiesForUnit filters that list and sorts it by type, and GetAbilitiesForBundle
 * keeps only the abilities that every bundle unit passes.
 */
using System;
using System.Collections.Generic;

using System.Linq;

public class UnitAbilitiesManager
{
    /// <summary>
    /// Base of every ability. Id and type are set once by the subclass constructor and never
    /// change, so instances can serve as dictionary keys and be shared by all callers of the
    /// singleton.
    /// </summary>
    public abstract class Ability
    {
        private readonly AbilityId id;

        private readonly AbilityType type;

        protected Ability(AbilityId id, AbilityType type)
        {
            this.id = id;
            this.type = type;
        }

        public AbilityId Id
        {
            get
            {
                return id;
            }
        }

        public AbilityType Type
        {
            get
            {
                return type;
            }
        }



        /// <summary>
        /// Decides whether the given template has this ability. The result drives both the per-unit
        /// listing and the bundle intersection, so a change here affects both.
        /// </summary>
        public abstract bool IsCreatureHaveAbility(CreatureTemplate creature);
    }

    /// <summary>
    /// The numeric values are the sort key used by SortByType, so Special (1) abilities are listed
    /// before Attack (2), and Attack before Resist (3).
    /// </summary>
    public enum AbilityType
    {
        None = 0,
        Special = 1,
        Attack = 2,
        Resist = 3,
    }

    /// <summary>
    /// Member names feed the localization key built in GetDescription, so renaming a member changes
    /// which text is looked up.
    /// </summary>
    public enum AbilityId
    {
        None = 0,
        BaseAttacker = 1,
        BuffTeammates = 2,
        FastShooting = 3,
        FireDamage = 4,
        FireResist = 5,
        Freezing = 6,
        Push = 7,
        RangeResist = 8,
        ResurrectResist = 9,
        Resurrection = 10,
        Healing = 11,
        TeammatesDebuffer = 12,
        SpecialAttack = 13,
        Dodge = 14,
        Shield = 15,
        Drop = 16,
        Thief = 17,
        PoisonResist = 18,
        DirectControl = 19,
        MeleeResist = 20,
        HeadStart = 21,
        SilentKill = 22,
        DoubleAttack = 23,
        Dash = 24,
    }



    private class AbilityEnemyBaseAttacker : Ability
    {
        public AbilityEnemyBaseAttacker() : base(AbilityId.BaseAttacker, AbilityType.Special)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            // Looks up targeting info by unit id through DataReader and returns its
            // enemy-base-attacker flag.
            return DataReader.GetInstance().GetUnitTargetingInfo(creature.UnitId).IsEnemyBaseAttacker;
        }
    }

    private class AbilityBuffTeammates : Ability
    {
        public AbilityBuffTeammates() : base(AbilityId.BuffTeammates, AbilityType.Special)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return creature.UnitId == CreatureTemplate.CreatureType.h_soldierCap;
        }
    }

    private class AbilityFastShooting : Ability
    {
        /// <summary>
        /// Holding any one of these weapon types is enough, so a creature with only an AK47
        /// qualifies.
        /// </summary>
        private readonly Weapon.WeaponType[] fastShootingWeapons = new Weapon.WeaponType[4]
        {
            Weapon.WeaponType.Uzi,
            Weapon.WeaponType.Mp5,
            Weapon.WeaponType.AK47,
            Weapon.WeaponType.Turret
        };

        public AbilityFastShooting() : base(AbilityId.FastShooting, AbilityType.Attack)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return fastShootingWeapons.Any((Weapon.WeaponType w) => UnitsManager.Instance.IsCreatureHaveWeapon(creature, w));
        }
    }

    private class AbilityFireDamage : Ability
    {
        private readonly CreatureTemplate.CreatureType[] fireDamageCreatures = new CreatureTemplate.CreatureType[3]
        {
            CreatureTemplate.CreatureType.item_red_barrel,
            CreatureTemplate.CreatureType.item_molotov,
            CreatureTemplate.CreatureType.h_swat
        };

        private readonly Weapon.WeaponType[] fireShootingWeapons = new Weapon.WeaponType[1]
        {
            Weapon.WeaponType.Flamethrower
        };

        public AbilityFireDamage() : base(AbilityId.FireDamage, AbilityType.Attack)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            // The listed creature types qualify without any weapon check; every other creature
            // needs one of the fire weapons below.
            if (fireDamageCreatures.Contains(creature.UnitId))
            {
                return true;
            }

            return fireShootingWeapons.Any((Weapon.WeaponType w) => UnitsManager.Instance.IsCreatureHaveWeapon(creature, w));
        }
    }

    private class AbilityFireResist : Ability
    {
        public AbilityFireResist() : base(AbilityId.FireResist, AbilityType.Resist)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            // Only a strictly positive fire resist counts; zero or a negative value gives false.
            return creature.DamageResist.GetResist(DamageType.Fire) > 0f;
        }
    }

    private class AbilityFreezing : Ability
    {
        public AbilityFreezing() : base(AbilityId.Freezing, AbilityType.Attack)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            // True when any damage type has a positive freeze value; an empty Freeze collection
            // gives false.
            return creature.Freeze.Any((KeyValuePair<DamageType, int> x) => x.Value > 0);
        }
    }

    private class AbilityPush : Ability
    {
        public AbilityPush() : base(AbilityId.Push, AbilityType.Attack)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return creature.PushInfo.HavePush;
        }
    }

    private class AbilityBulletResist : Ability
    {
        public AbilityBulletResist() : base(AbilityId.RangeResist, AbilityType.Resist)
        {
        }

        /// <summary>
        /// Despite the class name, this registers the RangeResist id and tests resist to Range
        /// damage.
        /// </summary>
        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return creature.DamageResist.GetResist(DamageType.Range) > 0f;
        }
    }

    private class AbilityResurrectResist : Ability
    {
        public AbilityResurrectResist() : base(AbilityId.ResurrectResist, AbilityType.Resist)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            // Human persons qualify unless they are themselves resurrecting creatures.
            return UnitsManager.IsHumanPerson(creature.UnitId) && !CorpseManager.IsResurrectingCreature(creature.UnitId);
        }
    }

    private class AbilityResurrection : Ability
    {
        public AbilityResurrection() : base(AbilityId.Resurrection, AbilityType.Special)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            // This check must come first, because resurrecting info is only read for creatures
            // known to resurrect.
            if (!CorpseManager.IsResurrectingCreature(creature.UnitId))
            {
                return false;
            }
            
            CreatureTemplate.CreatureType resurrectTo = CorpseManager.GetResurrectingInfo(creature.UnitId).ResurrectTo;
            // A resurrecting creature counts only when the type it resurrects into is not a
            // zombie.
            return !UnitsManager.IsZombie(resurrectTo);
        }
    }

    private class AbilityHealing : Ability
    {
        private readonly CreatureTemplate.CreatureType[] healingCreatures = new CreatureTemplate.CreatureType[1]
        {
            CreatureTemplate.CreatureType.h_medic
        };

        public AbilityHealing() : base(AbilityId.Healing, AbilityType.Special)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return healingCreatures.Contains(creature.UnitId);
        }
    }

    private class AbilityTeammatesDebuffer : Ability
    {
        public AbilityTeammatesDebuffer() : base(AbilityId.TeammatesDebuffer, AbilityType.Special)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return UnitsManager.IsTeammatesDebuffer(creature.UnitId);
        }
    }

    private class AbilitySpecialAttack : Ability
    {
        private readonly CreatureTemplate.CreatureType[] speicalAttackUnits = new CreatureTemplate.CreatureType[1]
        {
            CreatureTemplate.CreatureType.h_mechanic
        };

        public AbilitySpecialAttack() : base(AbilityId.SpecialAttack, AbilityType.Special)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return speicalAttackUnits.Contains(creature.UnitId);
        }
    }

    private class AbilityDodge : Ability
    {
        /// <summary>
        /// Filled once when the singleton is built, so later changes to behaviour mappings are not
        /// seen.
        /// </summary>
        List<CreatureTemplate.CreatureType> unitsWithDodge = new List<CreatureTemplate.CreatureType>();

        public AbilityDodge() : base(AbilityId.Dodge, AbilityType.Special)
        {
            System.Type behaviourType;
			// Scans the enum range h_naked to h_queen inclusive, so unit types outside that range
			// never get Dodge.
			for (CreatureTemplate.CreatureType unit = CreatureTemplate.CreatureType.h_naked; unit <= CreatureTemplate.CreatureType.h_queen; unit++)
			{
                // The behaviour type must equal DodgeableBehaviour exactly; the == comparison on
                // Type does not match a subclass.
                if (CreatureTemplate.TryGetBehaviourType(out behaviourType, unit) && behaviourType == typeof(DodgeableBehaviour))
                {
                    unitsWithDodge.Add(unit);
                }
            }
		}

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return unitsWithDodge.Contains(creature.UnitId);
        }
    }

    private class AbilityShield : Ability
    {
        List<CreatureTemplate.CreatureType> unitsWithShield = new List<CreatureTemplate.CreatureType>();

        public AbilityShield() : base(AbilityId.Shield, AbilityType.Special)
        {
			// Snapshot of templates with MaxShield above zero, taken when the singleton is built;
			// unit types with no template are skipped.
			for (CreatureTemplate.CreatureType unit = CreatureTemplate.CreatureType.h_naked; unit <= CreatureTemplate.CreatureType.h_queen; unit++)
			{
                CreatureTemplate creature = UnitsManager.Instance.GetCreature(unit);
                if (creature != null && creature.MaxShield > 0)
                {
                    unitsWithShield.Add(unit);
                }
            }
		}

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return unitsWithShield.Contains(creature.UnitId);
        }
    }

    private class AbilityDrop : Ability
    {
        List<CreatureTemplate.CreatureType> unitsWithDrop = new List<CreatureTemplate.CreatureType>();

        public AbilityDrop() : base(AbilityId.Drop, AbilityType.Special)
        {
            // Adds every enum value from HumanItemsBegin through h_ranger inclusive, relying on
            // their declaration order, with no template check.
            for (CreatureTemplate.CreatureType unit = CreatureTemplate.CreatureType.HumanItemsBegin; unit <= CreatureTemplate.CreatureType.h_ranger; unit++)
            {
                unitsWithDrop.Add(unit);
            }

            unitsWithDrop.Add(CreatureTemplate.CreatureType.h_specops);
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return unitsWithDrop.Contains(creature.UnitId);
        }
    }    

    private class AbilityThief : Ability
    {
        List<CreatureTemplate.CreatureType> unitsWithAbility = new List<CreatureTemplate.CreatureType>();

        public AbilityThief() : base(AbilityId.Thief, AbilityType.Special)
        {
            unitsWithAbility.Add(CreatureTemplate.CreatureType.h_austin);
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return unitsWithAbility.Contains(creature.UnitId);
        }
    }

    private class AbilityPoisonResist : Ability
    {
        List<CreatureTemplate.CreatureType> unitsWithAbility = new List<CreatureTemplate.CreatureType>();

        public AbilityPoisonResist() : base(AbilityId.PoisonResist, AbilityType.Resist)
        {
			// Unlike the fire, range and melee resists, which are read live from the passed
			// template, poison resist is read once here for the h_naked to h_queen range.
			for (CreatureTemplate.CreatureType unit = CreatureTemplate.CreatureType.h_naked; unit <= CreatureTemplate.CreatureType.h_queen; unit++)
			{
                CreatureTemplate creature = UnitsManager.Instance.GetCreature(unit);
                if (creature != null && creature.DamageResist.GetResist(DamageType.Poison) > 0f)
                {
                    unitsWithAbility.Add(unit);
                }
            }
		}

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return unitsWithAbility.Contains(creature.UnitId);
        }
    }

    private class AbilityDirectControl : Ability
    {
        List<CreatureTemplate.CreatureType> unitsWithAbility = new List<CreatureTemplate.CreatureType>();

        public AbilityDirectControl() : base(AbilityId.DirectControl, AbilityType.Special)
        {
            // Fixed set of three unit types that qualify.
            unitsWithAbility.Add(CreatureTemplate.CreatureType.h_grenader);
            unitsWithAbility.Add(CreatureTemplate.CreatureType.h_chopper);
            unitsWithAbility.Add(CreatureTemplate.CreatureType.h_queen);
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return unitsWithAbility.Contains(creature.UnitId);
        }
    }

    private class AbilityMeleeResist : Ability
    {
        public AbilityMeleeResist() : base(AbilityId.MeleeResist, AbilityType.Resist)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return creature.DamageResist.GetResist(DamageType.Melee) > 0f;
        }
    }

    private class AbilitySilentKill : Ability
    {
        List<CreatureTemplate.CreatureType> unitsWithAbility = new List<CreatureTemplate.CreatureType>();

        public AbilitySilentKill() : base(AbilityId.SilentKill, AbilityType.Special)
        {
            // h_agent is also listed by HeadStart and DoubleAttack, so it reports three abilities
            // from these lists.
            unitsWithAbility.Add(CreatureTemplate.CreatureType.h_agent);
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return unitsWithAbility.Contains(creature.UnitId);
        }
    }

    private class AbilityHeadStart : Ability
    {
        List<CreatureTemplate.CreatureType> unitsWithAbility = new List<CreatureTemplate.CreatureType>();

        public AbilityHeadStart() : base(AbilityId.HeadStart, AbilityType.Special)
        {
            unitsWithAbility.Add(CreatureTemplate.CreatureType.h_agent);
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return unitsWithAbility.Contains(creature.UnitId);
        }
    }

    private class AbilityDoubleAttack : Ability
    {
        List<CreatureTemplate.CreatureType> unitsWithAbility = new List<CreatureTemplate.CreatureType>();

        public AbilityDoubleAttack() : base(AbilityId.DoubleAttack, AbilityType.Special)
        {
            unitsWithAbility.Add(CreatureTemplate.CreatureType.h_agent);
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return unitsWithAbility.Contains(creature.UnitId);
        }
    }

    private class AbilityDash : Ability
    {
        List<CreatureTemplate.CreatureType> unitsWithAbility = new List<CreatureTemplate.CreatureType>();

        public AbilityDash() : base(AbilityId.Dash, AbilityType.Special)
        {
            unitsWithAbility.Add(CreatureTemplate.CreatureType.h_carol);
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return unitsWithAbility.Contains(creature.UnitId);
        }
    }

    /// <summary>
    /// Created on first access to Instance, not at type load.
    /// </summary>
    static UnitAbilitiesManager instance; 

    /// <summary>
    /// Registration order; OrderBy is stable, so abilities of the same type keep this order in
    /// GetAbilitiesForUnit.
    /// </summary>
    private readonly List<Ability> abilities;
    /// <summary>
    /// The field initializers below run before this body, so every field added here is already
    /// constructed. Building the singleton also runs the scanning constructors, which call
    /// UnitsManager.Instance and CreatureTemplate, so those must be ready at the first Instance
    /// access.
    /// </summary>
    private UnitAbilitiesManager()
    {
        abilities = new List<Ability>();
        abilities.Add(enemyBaseAttacker);
        abilities.Add(buffTeammates);
        abilities.Add(fastShooting);
        abilities.Add(fireDamage);
        abilities.Add(fireResist);
        abilities.Add(freezing);
        abilities.Add(push);
        abilities.Add(bulletResist);
        abilities.Add(resurrectResist);
        abilities.Add(resurrection);
        abilities.Add(healing);
        abilities.Add(teammatesDebuffer);
        abilities.Add(specialAttack);
        abilities.Add(dodge);
        abilities.Add(shield);
        abilities.Add(drop);
        abilities.Add(thief);
        abilities.Add(poisonResist);
        abilities.Add(directControl);
        abilities.Add(meleeResist);
        abilities.Add(headStart);
        abilities.Add(silentKill);
        abilities.Add(doubleAttack);
        abilities.Add(dash);
    }

    AbilityEnemyBaseAttacker enemyBaseAttacker = new AbilityEnemyBaseAttacker();
    AbilityBuffTeammates buffTeammates = new AbilityBuffTeammates();
    AbilityFastShooting fastShooting = new AbilityFastShooting();
    AbilityFireDamage fireDamage = new AbilityFireDamage();
    AbilityFireResist fireResist = new AbilityFireResist();
    AbilityFreezing freezing = new AbilityFreezing();
    AbilityPush push = new AbilityPush();
    AbilityBulletResist bulletResist = new AbilityBulletResist();
    AbilityResurrectResist resurrectResist = new AbilityResurrectResist();
    AbilityResurrection resurrection = new AbilityResurrection();
    AbilityHealing healing = new AbilityHealing();
    AbilityTeammatesDebuffer teammatesDebuffer = new AbilityTeammatesDebuffer();
    AbilitySpecialAttack specialAttack = new AbilitySpecialAttack();
    AbilityDodge dodge = new AbilityDodge();
    AbilityShield shield = new AbilityShield();
    AbilityDrop drop = new AbilityDrop();
    AbilityThief thief = new AbilityThief();
    AbilityPoisonResist poisonResist = new AbilityPoisonResist();
    AbilityDirectControl directControl = new AbilityDirectControl();
    AbilityMeleeResist meleeResist = new AbilityMeleeResist();
    AbilityHeadStart headStart = new AbilityHeadStart();
    AbilitySilentKill silentKill = new AbilitySilentKill();
    AbilityDoubleAttack doubleAttack = new AbilityDoubleAttack();
    AbilityDash dash = new AbilityDash();

    public static UnitAbilitiesManager Instance
    {
        get
        {
            // The first call builds the manager and every ability list; later calls return that
            // same object.
            if (instance == null)
            {
                instance = new UnitAbilitiesManager();
            }

            return instance;
        }
    }

    public string GetDescription(AbilityId id)
    {
        // Builds the key from the enum name, so FireResist looks up
        // "unit.ability.description.FireResist".
        return LocalizationManager.Instance.Get("unit.ability.description." + id.ToString());
    }

    public IEnumerable<Ability> GetAbilitiesForUnit(CreatureTemplate creature)
    {
        // The result is deferred, so predicates run again on each enumeration. For example, a
        // creature with Push (Attack) and Healing (Special) yields Healing, then Push.
        return abilities.Where(a => a.IsCreatureHaveAbility(creature)).OrderBy(SortByType);
    }

    public Ability[] GetAbilitiesForBundle(Product product)
    {
        // Maps the product id to its shop bundle type and delegates to the overload below.
        return GetAbilitiesForBundle(ProductsManager.GetShopBundleType(product.Id));
    }

    public Ability[] GetAbilitiesForBundle(Shop.ShopBundleType bundle)
    {
        // Each unit type unlocked by the bundle is checked against every registered ability.
        CreatureTemplate.CreatureType[] bundleUnits = Shop.Instance.GetUnitsUnlockingByShopBundle(bundle);

        // Counts, per ability, how many bundle units have it. Keys are the singleton's shared
        // Ability instances.
        Dictionary<Ability, int> count = new Dictionary<Ability, int>();

        foreach (CreatureTemplate.CreatureType unit in bundleUnits)
        {
            CreatureTemplate creature = UnitsManager.Instance.GetCreature(unit);
            // Each ability appears at most once per unit here, so a count can never exceed the
            // number of units.
            foreach (Ability ability in GetAbilitiesForUnit(creature))
            {
                if (count.ContainsKey(ability))
                {
                    count[ability]++;
                }
                else
                {
                    count[ability] = 1;
                }
            }
        }

        // Keeps abilities whose count equals the unit count, meaning every unit has them. With
        // three units, FireResist found 3 times is kept, while Healing found once is dropped. An
        // empty bundle leaves the dictionary empty and returns an empty array.
        return count.Where(pair => pair.Value == bundleUnits.Length).Select(pair => pair.Key).ToArray();
    }

    private int SortByType(Ability ability)
    {
        // The enum value of the ability type is the sort key.
        return (int)ability.Type;
    }
}
