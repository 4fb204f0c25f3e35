/*
 * Holds the battle tuning values in one shared instance. LoadItems fills every property from the
 * config dictionary, and ClearLoadedItems drops the two object-valued properties. Ints are read
 * with 0 passed as the default, bools go through Convert.ToBoolean, and floats go through GetFloat
 * and ParseFloat, which read the value as text in invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// The battle tuning values, read from the config keys "battleparam_*".
public class BattleParams : CommonReader
{
    /// <summary>
    /// Created eagerly and never replaced; the private constructor allows no other instance.
    /// </summary>
    private static BattleParams instance = new BattleParams();

    private BattleParams() : base("battleparam_")
    {
    }

    public static BattleParams Instance
    {
        get { return instance; }
    }

    public int StartingManaResource { get; private set; }
    public int StartingRageResource { get; private set; }
    public int WaterBuffDropAmount { get; private set; }
    public float TimeToAutoHideWater { get; private set; }
    public bool FriendlyFireOn { get; private set; }
    public int SwatFireChance { get; private set; }
    public int SwatFireDamage { get; private set; }
    public float RandomPushResist { get; private set; }
    public bool RandomAgility { get; private set; }
    public bool RandomAggression { get; private set; }
    public bool RandomMoveSpeed { get; private set; }
    public bool RandomCritChance { get; private set; }
    public int EliteHumanChance { get; private set; }
    public int BonusZombieRageChance { get; private set; }
    public int BonusZombieRage { get; private set; }
    public float ImmortalTimeAfterResurrectSeconds { get; private set; }
    public float UnitFreezeDebuffTime { get; private set; }
    public float SandstormRangeMultiplier { get; private set; }
    public int ShieldRadius { get; private set; }
    public float PsyPushSpeed { get; private set; }
    public float PsyPushForce { get; private set; }
    public float PsyMaxPushDistance { get; private set; }
    public int InsectJumpDamage { get; private set; }
    public Vector3 InsectJumpColliderSize { get; private set; }
    public int DemonBonusDmg { get; private set; }
    public int GeneratorOnSpawnDamage { get; private set; }
    public int AlienCopRestoreHP { get; private set; }
    public int BuilderRunSpecialSpeed { get; private set; }
    public int BuilderRunSelfDamage { get; private set; }
    public float ChopperPercentForHeal { get; private set; }
    public float ChopperHealCooldown { get; private set; }
    public float GrenaderGrenadeCooldownSeconds { get; private set; }
    public float QueenGrenadeCooldownSeconds { get; private set; }
    public float CarolJumpRangeSqrMagnitude { get; private set; }
    public int BillManualShootTapRadius { get; private set; }
    public float BanditTruckAttackCooldown { get; private set; }
    public float CephalopodaFinalStrikeCooldown { get; private set; }
    public float CephalopodaSimpleAttackCooldown { get; private set; }
    public int CephalopodaSimpleAttackDamage { get; private set; }
    public int CephalopodaFireRepeatDamage { get; private set; }
    public int CephalopodaUltDamage { get; private set; }
    public SandWaveStorage SandWaveData { get; private set; }
    public OnDeadConversion DeadConversion { get; private set; }

    /// <summary>
    /// Only the two reference properties are reset. Numbers and flags keep their last values until
    /// the next LoadItems.
    /// </summary>
    public override void ClearLoadedItems()
    {
        SandWaveData = null;
        DeadConversion = null;
    }

    /// <summary>
    /// Properties are set one by one in this order. If a value throws midway, the earlier
    /// properties already hold new values and the later ones keep their old values.
    /// </summary>
    public override bool LoadItems(Dictionary<string, object> dict)
    {
        StartingManaResource = GetPrefixedIntValue(dict, "StartingManaResource", 0);
        StartingRageResource = GetPrefixedIntValue(dict, "StartingRageResource", 0);
        WaterBuffDropAmount = GetPrefixedIntValue(dict, "WaterBuffDropAmount", 0);
        TimeToAutoHideWater = GetFloat(dict, "TimeToAutoHideWater");
        // Convert.ToBoolean accepts a boolean, a number (non-zero is true), or the text True or
        // False in any case. Other text, such as 1, throws FormatException.
        FriendlyFireOn = Convert.ToBoolean(GetPrefixedValue(dict, "FriendlyFireOn", false));
        SwatFireChance = GetPrefixedIntValue(dict, "SwatFireChance", 0);
        SwatFireDamage = GetPrefixedIntValue(dict, "SwatFireDamage", 0);
        RandomPushResist = GetFloat(dict, "RandomPushResist");
        RandomAgility = Convert.ToBoolean(GetPrefixedValue(dict, "RandomAgility", false));
        RandomAggression = Convert.ToBoolean(GetPrefixedValue(dict, "RandomAggression", false));
        RandomMoveSpeed = Convert.ToBoolean(GetPrefixedValue(dict, "RandomMoveSpeed", false));
        RandomCritChance = Convert.ToBoolean(GetPrefixedValue(dict, "RandomCritChance", false));
        EliteHumanChance = GetPrefixedIntValue(dict, "EliteHumanChance", 0);
        BonusZombieRageChance = GetPrefixedIntValue(dict, "BonusZombieRageChance", 0);
        BonusZombieRage = GetPrefixedIntValue(dict, "BonusZombieRage", 0);
        ImmortalTimeAfterResurrectSeconds = GetFloat(dict, "ImmortalTimeAfterResurrectSeconds");
        UnitFreezeDebuffTime = GetFloat(dict, "UnitFreezeDebuffTime");
        SandstormRangeMultiplier = GetFloat(dict, "SandstormRangeMultiplier");
        ShieldRadius = GetPrefixedIntValue(dict, "ShieldRadius", 0);
        PsyPushSpeed = GetFloat(dict, "PsyPushSpeed");
        PsyPushForce = GetFloat(dict, "PsyPushForce");
        PsyMaxPushDistance = GetFloat(dict, "PsyMaxPushDistance");
        InsectJumpDamage = GetPrefixedIntValue(dict, "InsectJumpDamage", 0);
        // Expects three numbers separated by single spaces. For example, 1,5 2 0.5 gives (1.5, 2,
        // 0.5). Fewer than three parts throws IndexOutOfRangeException, and a double space leaves
        // an empty part that float.Parse rejects.
        var size = GetPrefixedValue(dict, "InsectJumpColliderSize", "0 0 0").ToString().Split(' ');
        InsectJumpColliderSize = new Vector3(ParseFloat(size[0]), ParseFloat(size[1]), ParseFloat(size[2]));
        DemonBonusDmg = GetPrefixedIntValue(dict, "DemonBonusDmg", 0);
        GeneratorOnSpawnDamage = GetPrefixedIntValue(dict, "GeneratorOnSpawnDamage", 0);
        AlienCopRestoreHP = GetPrefixedIntValue(dict, "AlienCopRestoreHP", 0);
        BuilderRunSpecialSpeed = GetPrefixedIntValue(dict, "BuilderRunSpecialSpeed", 0);
        BuilderRunSelfDamage = GetPrefixedIntValue(dict, "BuilderRunSelfDamage", 0);
        ChopperPercentForHeal = GetFloat(dict, "ChopperPercentForHeal");
        ChopperHealCooldown = GetFloat(dict, "ChopperHealCooldown");
        GrenaderGrenadeCooldownSeconds = GetFloat(dict, "GrenaderGrenadeCooldownSeconds");
        QueenGrenadeCooldownSeconds = GetFloat(dict, "QueenGrenadeCooldownSeconds");
        CarolJumpRangeSqrMagnitude = GetFloat(dict, "CarolJumpRangeSqrMagnitude");
        BillManualShootTapRadius = GetPrefixedIntValue(dict, "BillManualShootTapRadius", 0);
        BanditTruckAttackCooldown = GetFloat(dict, "BanditTruckAttackCooldown");
        CephalopodaFinalStrikeCooldown = GetFloat(dict, "CephalopodaFinalStrikeCooldown");
        CephalopodaSimpleAttackCooldown = GetFloat(dict, "CephalopodaSimpleAttackCooldown");
        CephalopodaSimpleAttackDamage = GetPrefixedIntValue(dict, "CephalopodaSimpleAttackDamage", 0);
        CephalopodaFireRepeatDamage = GetPrefixedIntValue(dict, "CephalopodaFireRepeatDamage", 0);
        CephalopodaUltDamage = GetPrefixedIntValue(dict, "CephalopodaUltDamage", 0);
        // Both objects are built anew from the same dictionary on each load.
        SandWaveData = new SandWaveStorage(dict);
        DeadConversion = new OnDeadConversion().Load(dict);
        // Always returns true once it gets here; a bad value throws out of this method instead of
        // returning false.
        return true;
    }

    private float GetFloat(Dictionary<string, object> dict, string key)
    {
        // The default 0 becomes the text 0 and so 0f. A value is turned into text first, so a
        // double 1.5 under a culture with a comma decimal mark becomes 1,5, which ParseFloat turns
        // back into 1.5.
        return ParseFloat(GetPrefixedValue(dict, key, 0).ToString());
    }

    private static float ParseFloat(string s)
    {
        // Commas become points before parsing in invariant culture, so 2,5 and 2.5 both read as
        // 2.5. Text that uses a comma as a thousands mark, such as 1,000.5, becomes 1.000.5 and
        // throws FormatException.
        return float.Parse(s.Replace(",", "."), CultureInfo.InvariantCulture);
    }
}
