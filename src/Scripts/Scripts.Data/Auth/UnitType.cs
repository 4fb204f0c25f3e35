/// <summary>
/// None is -1, so the default value 0 is Human; Zombie, Base and Support follow.
/// </summary>
public enum UnitType
{
    None = -1,
    Human,
    Zombie,
    Base,
    Support
}
