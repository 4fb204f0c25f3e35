/// <summary>
/// Identifiers of the cars, with None as the zero value.
/// </summary>
public enum CarId
{
    None,
    Bus1,
}
