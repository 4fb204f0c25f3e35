/// <summary>
/// Each member's name, after "achievement_", is the id reported to the social service.
/// </summary>
public enum Achievement
{
    FirstUpgrade,
    Rank12,
    OpenMilitaryPack,
    UseXRay,
    Freeze3Zombies,
    MeetRobber,
    BuyFromSeller
}
