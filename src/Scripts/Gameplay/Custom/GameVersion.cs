/// <summary>
/// Holds four version numbers (general, major, minor and release), which are fixed at construction
/// and exposed through read-only properties. It has no comparison or formatting of its own, so
/// callers combine the parts themselves.
/// </summary>
public class GameVersion
{
    private readonly int generalVersion;
    private readonly int majorVersion;
    private readonly int minorVersion;
    private readonly int releaseNumber;

    public GameVersion(int generalVersion, int majorVersion, int minorVersion, int releaseNumber)
    {
        this.generalVersion = generalVersion;
        this.majorVersion = majorVersion;
        this.minorVersion = minorVersion;
        this.releaseNumber = releaseNumber;
    }

    public int GeneralVersion
    {
        get { return generalVersion; }
    }

    public int MajorVersion
    {
        get { return majorVersion; }
    }

    public int MinorVersion
    {
        get { return minorVersion; }
    }

    public int ReleaseNumber
    {
        get { return releaseNumber; }
    }
}
