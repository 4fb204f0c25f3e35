/// <summary>
/// Tracks AoeObject zones and answers whether an IBounds object is inside any of them.
/// </summary>
public interface IFireZonesTracker
{
    void Track(AoeObject zone);

    void Untrack(AoeObject zone);

    bool IsInAnyFireZone(IBounds obj);
}
