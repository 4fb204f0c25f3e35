/// <summary>
/// Keys for an attack's options, set in DoAttack's callback, as CarBumper sets Critical and
/// DamagePastShield.
/// </summary>
public enum AttackOption
{
    Critical,
    DamagePastShield,
    DenySpawnDamageEffect,
    PlaySound,
    TransformPosition,
    DealerUnitId
}
