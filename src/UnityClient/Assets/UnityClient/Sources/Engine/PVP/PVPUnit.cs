/// <summary>
/// Holds one unit of a PVP deck: its creature type, its board position and, when built with the
/// six-argument constructor, its level and its health, attack and luck bonuses. The two-argument
/// constructor leaves those four at zero. Values come in as bytes and are exposed as ints, and the
/// private setters mean a unit cannot change after it is built.
/// </summary>
public class PVPUnit
{
    public PVPUnit(CreatureTemplate.CreatureType creatureType,
        byte unitLevel, byte healthBonus, byte attackBonus, byte luckBonus, byte position)
    {
        CreatureType = creatureType;
        UnitLevel = unitLevel;
        HealthBonus = healthBonus;
        AttackBonus = attackBonus;
        LuckBonus = luckBonus;
        Position = position;
    }

    public PVPUnit(CreatureTemplate.CreatureType creatureType, byte position)
    {
        CreatureType = creatureType;
        Position = position;
    }

    public CreatureTemplate.CreatureType CreatureType { get; private set; }
    public int UnitLevel { get; private set; }
    public int HealthBonus { get; private set; }
    public int AttackBonus { get; private set; }
    public int LuckBonus { get; private set; }
    public int Position { get; private set; }
}
