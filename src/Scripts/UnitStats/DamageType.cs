/// <summary>
/// The kind of damage passed to DoAttack; CarBumper's bumper kill passes Melee.
/// </summary>
public enum DamageType
{
    Melee,
    Range,
    Fire,
    Poison,
    Explosion,
    Base,
    ImmortalBoss
}
