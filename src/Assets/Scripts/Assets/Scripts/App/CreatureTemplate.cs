/*
 * Holds one unit type's stats: water or rage cost, cooldown, rank, buy condition, health, shield,
 * damage, resists, morale and an optional ranged weapon, whose absence makes the unit melee.
 * Static helpers turn unit names into CreatureType values, list every real unit id, and pick the
 * behaviour component type for a unit. That choice checks a fixed table first, then falls back to
 * rules by unit kind that it asks of UnitsManager. The nested enums and small classes hold the id
 * space, upgrade categories, and the cost, buy and morale records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// A unit type as the config describes it: cost, health, damage, resists, weapon and morale.
public class CreatureTemplate
{
	/// <summary>
	/// Creates the damage, resist and morale objects up front, so MeleeDamage, PoisonDamage,
	/// DamageResist and MoraleV2 are never null; both damages start at value 0. Weapon, Cost,
	/// BuyCondition, PushInfo and Freeze are not created here and stay null until assigned.
	/// </summary>
	public CreatureTemplate()
	{
		this.MeleeDamage = new Damage(DamageType.Melee, 0, 0f);
		this.PoisonDamage = new Damage(DamageType.Poison, 0, 0f);
		this.DamageResist = new DamageResist();
		this.MoraleV2 = new MoraleInfo();
	}

	public CreatureTemplate.CreatureType UnitId { get; set; }

	public CreatureTemplate.CostInfo Cost { get; set; }

	public TimeSpan Cooldown { get; set; }

	public int PlayerRank { get; set; }

	public CreatureTemplate.UnitBuyCondition BuyCondition { get; set; }

	public int PresentationOrderId { get; set; }

	public float MaxHP { get; set; }

	public float MaxShield { get; set; }

	public Damage MeleeDamage { get; private set; }

	public Damage PoisonDamage { get; private set; }

	public int MoveSpeedVisual { get; set; }

	public CreatureTemplate.CreatureUpgradeCategory UpgradeCategory { get; set; }

	public PushInfo PushInfo { get; set; }

	public Dictionary<DamageType, int> Freeze { get; set; }

	public int Agility { get; set; }

	public int Aggression { get; set; }

	public float AoeRadius { get; set; }

	public float AoeHalfRadiusZ { get; set; }

	public DamageResist DamageResist { get; private set; }

	public int IdleCount { get; set; }

	public CreatureTemplate.MoraleInfo MoraleV2 { get; private set; }

	public int SpecialActionProbability { get; set; }

	public Weapon Weapon { get; set; }

	public int Noise { get; set; }

	public int SpawnShift { get; set; }

	/// <summary>
	/// A template counts as melee exactly when it has no Weapon; TryGetBehaviourType applies the
	/// same test to humans and bandits to choose the ranged behaviour.
	/// </summary>
	public bool IsMeleeUnit
	{
		get
		{
			return this.Weapon == null;
		}
	}

	/// <summary>
	/// Enum.GetValues lists None, Empty and none separately although all three are 0, so Distinct
	/// collapses them into one 0 before the filter drops it along with the HumanItemsBegin marker
	/// (100). Every other member stays in the result, including h_base and z_base.
	/// </summary>
	public static IEnumerable<CreatureTemplate.CreatureType> AllUnitIds
	{
		get
		{
			return ((CreatureTemplate.CreatureType[])Enum.GetValues(typeof(CreatureTemplate.CreatureType))).Distinct().Where((CreatureTemplate.CreatureType t) => t != CreatureTemplate.CreatureType.None && t != CreatureTemplate.CreatureType.HumanItemsBegin);
		}
	}

	/// <summary>
	/// Returns the stat an upgrade type works on, as an int. MaxHP is truncated (120.9 gives 120),
	/// Ranged gives 0 for a melee template, and any other upgrade type gives 0.
	/// </summary>
	public int GetUpgradeableValue(UnitUpgradeManager.UpgradeType upgradeType)
	{
		switch (upgradeType)
		{
		case UnitUpgradeManager.UpgradeType.Health:
			return (int)this.MaxHP;
		case UnitUpgradeManager.UpgradeType.Melee:
			return this.MeleeDamage.Value;
		case UnitUpgradeManager.UpgradeType.Ranged:
			return (this.Weapon == null) ? 0 : this.Weapon.Damage.Value;
		case UnitUpgradeManager.UpgradeType.Speed:
			return this.MoveSpeedVisual;
		default:
			return 0;
		}
	}

	/// <summary>
	/// Enum.TryParse alone would accept a numeric string such as "999" and yield an undefined
	/// value, so the IsDefined check turns that into a failure. The name match is case-sensitive.
	/// On any failure unit is set to None and false is returned; the warning is logged only when
	/// asked for.
	/// </summary>
	public static bool ParseUnit(string unitString, out CreatureTemplate.CreatureType unit, bool logWarning = false)
	{
		if (Enum.TryParse<CreatureTemplate.CreatureType>(unitString, out unit) && Enum.IsDefined(typeof(CreatureTemplate.CreatureType), unit))
		{
			return true;
		}
		if (logWarning)
		{
			Debug.LogWarning("Can't parse unit: " + unitString);
		}
		unit = CreatureTemplate.CreatureType.None;
		return false;
	}

	/// <summary>
	/// Always logs on failure and returns None, so a caller can't tell a bad string from the
	/// literal "None".
	/// </summary>
	public static CreatureTemplate.CreatureType ParseUnit(string unitString)
	{
		CreatureTemplate.CreatureType unit;
		CreatureTemplate.ParseUnit(unitString, out unit, true);
		return unit;
	}

	/// <summary>
	/// Replaces the whole local position of transform with the three offsets CreaturesOffsets gives
	/// for the type, not only its Y.
	/// </summary>
	public static void ApplyAnimOffsetY(CreatureTemplate.CreatureType type, Transform transform)
	{
		float offsetX;
		float offsetY;
		float offsetZ;
		CreaturesOffsets.GetFootOffsetY(type, out offsetX, out offsetY, out offsetZ);
		transform.localPosition = new Vector3(offsetX, offsetY, offsetZ);
	}

	/// <summary>
	/// Checks the explicit table first, so a type listed there keeps that behaviour even if a rule
	/// below would match it. Otherwise zombies get ZombieBehaviour. Humans and bandits get
	/// HumanRangeBehaviour when the template of their real type has a Weapon, and HumanBehaviour
	/// otherwise, including when no template is found. Any other type leaves behaviourType null
	/// from the failed lookup, and false is returned.
	/// </summary>
	public static bool TryGetBehaviourType(out Type behaviourType, CreatureTemplate.CreatureType type)
	{
		if (CreatureTemplate.Behaviours.TryGetValue(type, out behaviourType))
		{
			return true;
		}
		if (UnitsManager.IsZombie(type))
		{
			behaviourType = typeof(ZombieBehaviour);
		}
		else if (UnitsManager.IsHumanPersonOrUnCollectibleHuman(type) || UnitsManager.IsBandit(type))
		{
			CreatureTemplate creature = UnitsManager.Instance.GetCreature(UnitsManager.GetRealType(type));
			behaviourType = (creature != null && creature.Weapon != null) ? typeof(HumanRangeBehaviour) : typeof(HumanBehaviour);
		}
		return behaviourType != null;
	}

	/// <summary>
	/// Fixed behaviour for each listed unit type; it is consulted before the kind-based rules, so
	/// adding a type here overrides those rules for it.
	/// </summary>
	private static readonly Dictionary<CreatureTemplate.CreatureType, Type> Behaviours = new Dictionary<CreatureTemplate.CreatureType, Type>
	{
		{ CreatureTemplate.CreatureType.h_agent, typeof(AgentBehaviour) },
		{ CreatureTemplate.CreatureType.h_agent002, typeof(AgentBehaviour) },
		{ CreatureTemplate.CreatureType.h_carol, typeof(CarolBehaviour) },
		{ CreatureTemplate.CreatureType.h_charlotte, typeof(Charlotte) },
		{ CreatureTemplate.CreatureType.h_chopper, typeof(HumanChopperBehaviour) },
		{ CreatureTemplate.CreatureType.h_cop, typeof(HumanCopBehaviour) },
		{ CreatureTemplate.CreatureType.h_flamethrower, typeof(FlamethrowerBehaviour) },
		{ CreatureTemplate.CreatureType.h_grenader, typeof(GrenaderBehaviour) },
		{ CreatureTemplate.CreatureType.h_heavyGuard, typeof(HeavyGuardBehaviour) },
		{ CreatureTemplate.CreatureType.h_hero, typeof(DodgeableBehaviour) },
		{ CreatureTemplate.CreatureType.h_judi, typeof(JudiBehaviour) },
		{ CreatureTemplate.CreatureType.h_medic, typeof(MedicBehaviour) },
		{ CreatureTemplate.CreatureType.h_saw, typeof(SawBehaviour) },
		{ CreatureTemplate.CreatureType.h_soldierCap, typeof(SoldierCapBehaviour) },
		{ CreatureTemplate.CreatureType.h_specops, typeof(SpecopsBehaviour) },
		{ CreatureTemplate.CreatureType.h_bill, typeof(BillBehaviour) },
		{ CreatureTemplate.CreatureType.b_bill, typeof(BanditBillBehaviour) },
		{ CreatureTemplate.CreatureType.item_barrel, typeof(BarrelBehaviour) },
		{ CreatureTemplate.CreatureType.item_red_barrel, typeof(RedBarrelBehaviour) },
		{ CreatureTemplate.CreatureType.item_generator, typeof(GeneratorBehaviour) },
		{ CreatureTemplate.CreatureType.item_medkit, typeof(MedkitBehaviour) },
		{ CreatureTemplate.CreatureType.item_turret, typeof(TurretBehaviour) },
		{ CreatureTemplate.CreatureType.z_alienCop, typeof(AlienCopBehaviour) },
		{ CreatureTemplate.CreatureType.z_boomer, typeof(BoomerBehaviour) },
		{ CreatureTemplate.CreatureType.z_boss, typeof(BossBehaviour) },
		{ CreatureTemplate.CreatureType.z_builderRun, typeof(BuilderRunBehaviour) },
		{ CreatureTemplate.CreatureType.z_cephalopoda, typeof(CephalopodaBehaviour) },
		{ CreatureTemplate.CreatureType.z_chopper, typeof(ChopperBehaviour) },
		{ CreatureTemplate.CreatureType.z_cop, typeof(CopBehaviour) },
		{ CreatureTemplate.CreatureType.z_crank, typeof(CrankBehaviour) },
		{ CreatureTemplate.CreatureType.z_demon, typeof(DemonBehaviour) },
		{ CreatureTemplate.CreatureType.z_dog, typeof(DogBehaviour) },
		{ CreatureTemplate.CreatureType.z_insect, typeof(InsectBehaviour) },
		{ CreatureTemplate.CreatureType.z_kamikaze, typeof(KamikazeBehaviour) },
		{ CreatureTemplate.CreatureType.z_megavolt, typeof(MegavoltBehaviour) },
		{ CreatureTemplate.CreatureType.z_necromancer, typeof(NecromancerBehaviour) },
		{ CreatureTemplate.CreatureType.z_preAlien, typeof(PreAlienBehaviour) },
		{ CreatureTemplate.CreatureType.z_preEgg, typeof(PreEggBehaviour) },
		{ CreatureTemplate.CreatureType.z_prisoner, typeof(PrisonerBehaviour) },
		{ CreatureTemplate.CreatureType.z_psy, typeof(PsyBehaviour) },
		{ CreatureTemplate.CreatureType.z_puke, typeof(PukeBehaviour) },
		{ CreatureTemplate.CreatureType.z_shielder, typeof(ShielderBehaviour) },
		{ CreatureTemplate.CreatureType.z_smoker, typeof(SmokerBehaviour) },
		{ CreatureTemplate.CreatureType.z_sphere, typeof(SphereBehaviour) },
		{ CreatureTemplate.CreatureType.z_undead, typeof(UndeadBehaviour) },
		{ CreatureTemplate.CreatureType.z_witch, typeof(WitchBehaviour) },
		{ CreatureTemplate.CreatureType.z_yellowFat, typeof(YellowFatBehaviour) }
	};

	/// <summary>
	/// Members without an explicit value count on from the one before, so the blocks run 1-36, 40,
	/// 100-109, 200-262, 301-306, 400-402 and 501-502. Inserting a member inside a block shifts
	/// every later value in that block. None, Empty and none share 0, so ToString on 0 may return
	/// any of the three names.
	/// </summary>
	public enum CreatureType
	{
		None = 0,
		Empty = 0,
		none = 0,
		h_naked = 1,
		h_farmer,
		h_charlotte,
		h_builder,
		h_carlos,
		h_chopper,
		h_agent,
		h_carol,
		h_cop,
		h_welder,
		h_cheechmarin,
		h_glenn,
		h_firefighter,
		h_flamethrower,
		h_jailer,
		h_jailerrifle,
		h_ballisticShielder,
		h_soldierCap,
		h_medic,
		h_judi,
		h_grenader,
		h_saw,
		h_guard,
		h_sonya,
		h_berserker,
		h_mechanic,
		h_sniper,
		h_lester,
		h_hero,
		h_heavyGuard,
		h_specops,
		h_austin,
		h_swat,
		h_lightSoldier,
		h_toadstool,
		h_puke,
		h_queen = 40,
		HumanItemsBegin = 100,
		item_barrel,
		item_red_barrel,
		item_generator,
		item_medkit,
		item_molotov,
		item_nitrogen,
		item_turret,
		item_grenade,
		h_ranger,
		z_base = 200,
		z_naked,
		z_nakedRun,
		z_pumpkinNaked,
		z_pumpkinNakedRun,
		z_puke,
		z_cop,
		z_boomer,
		z_hunter,
		z_builder,
		z_builderRun,
		z_witch,
		z_skeleton,
		z_smoker,
		z_yellow,
		z_boss,
		z_soldierfat,
		z_bulletproof,
		z_cheechmarin,
		z_copsmall,
		z_megavolt,
		z_blackSkeleton,
		z_kamikaze,
		z_yellowFat,
		z_shielder,
		z_demon,
		z_firefighter,
		z_skeletonMillitary,
		z_undead,
		z_necromancer,
		z_skeletonSapper,
		z_alienCop,
		z_alienNaked,
		z_alienNakedRun,
		z_preAlien,
		z_egg,
		z_preEgg,
		z_insect,
		z_chinese,
		z_chineseExpl,
		z_chopper,
		z_crank,
		z_dog,
		z_freehugs,
		z_girl,
		z_heavyGuard,
		z_monk,
		z_offal,
		z_paramedic,
		z_prisoner,
		z_prisonerLocusts,
		z_psy,
		z_putrid,
		z_rotten,
		z_soldier,
		z_sphere,
		z_swat,
		z_twins,
		z_cephalopoda,
		z_xmasCop,
		z_xmasGirl,
		z_xmasNaked,
		z_xmasNakedRun,
		b_naked = 301,
		b_farmer,
		b_builder,
		b_cap,
		b_crazy,
		b_biker,
		h_base = 400,
		h_bill,
		b_bill,
		h_glenn2 = 501,
		h_agent002
	}

	public enum CreatureUpgradeCategory
	{
		None,
		Regular,
		Common,
		Golden
	}

	public enum CreatureGender
	{
		None,
		Male,
		Female
	}

	/// <summary>
	/// Water and Rage are both stored, but a positive Rage wins. For example, (water 50, rage 10)
	/// gives Resource Rage and Amount 10, while (50, 0) gives Water and 50.
	/// </summary>
	public class CostInfo
	{
		public CostInfo(int amount, int rageCost)
		{
			this.Water = amount;
			this.Rage = rageCost;
		}

		public int Water { get; private set; }

		public int Rage { get; private set; }

		public WaterManager.Resource Resource
		{
			get
			{
				return (this.Rage > 0) ? WaterManager.Resource.Rage : WaterManager.Resource.Water;
			}
		}

		public int Amount
		{
			get
			{
				return (this.Rage > 0) ? this.Rage : this.Water;
			}
		}
	}

	public class UnitBuyCondition
	{
		public UnitBuyCondition(InGameCurrencies currency, int amount)
		{
			this.Currency = currency;
			this.Amount = amount;
		}

		public InGameCurrencies Currency { get; private set; }

		public int Amount { get; private set; }

		/// <summary>
		/// Returns null when there is no "BuyCost" key or its text is empty. Otherwise the text is
		/// read as a reward string, and only its currency type and amount are kept.
		/// </summary>
		public static CreatureTemplate.UnitBuyCondition Parse(Dictionary<string, object> dict)
		{
			object value;
			if (!dict.TryGetValue("BuyCost", out value) || string.IsNullOrEmpty(value.ToString()))
			{
				return null;
			}
			QuestReward cost = QuestReward.Parse(value.ToString());
			return new CreatureTemplate.UnitBuyCondition(cost.CurrencyType, cost.CurrencyAmount);
		}
	}

	public class MoraleInfo
	{
		public int InitialMoral { get; set; }

		public int BDMoral { get; set; }

		public int MoralDistanceForward { get; set; }

		public int MoralDistanceBack { get; set; }

		public float AggressionPenalty { get; set; }

		public float AgilityPenalty { get; set; }
	}
}
