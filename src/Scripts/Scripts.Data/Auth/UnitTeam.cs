/// <summary>
/// Team sides: None is the default 0, followed by Left, Right and Neutral.
/// </summary>
public enum UnitTeam
{
    None,
    Left,
    Right,
    Neutral
}
