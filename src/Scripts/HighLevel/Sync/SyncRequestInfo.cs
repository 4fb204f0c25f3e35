/// <summary>
/// Carries the player identifiers and tokens for one sync request; each static factory fills only
/// one platform's fields, Game Center plus Facebook for iOS or Google player id plus id token for
/// Android, and leaves the rest null.
/// </summary>
public class SyncRequestInfo
{
    public SyncRequestInfo()
    {
    }

    /// <summary>
    /// Lets subclasses pair a Google player id with Facebook credentials, a mix neither factory
    /// produces.
    /// </summary>
    protected SyncRequestInfo(string googlePlayerId, string facebookUserId, string facebookAccessToken)
    {
        GooglePlayerId = googlePlayerId;
        FacebookUserId = facebookUserId;
        FacebookAccessToken = facebookAccessToken;
    }

    public static SyncRequestInfo CreateForIOS(string gameCenterPlayerId, string facebookUserId, string facebookAccessToken)
    {
        return new SyncRequestInfo
        {
            GameCenterPlayerId = gameCenterPlayerId,
            FacebookUserId = facebookUserId,
            FacebookAccessToken = facebookAccessToken
        };
    }

    public static SyncRequestInfo CreateForAndroid(string googlePlayerId, string googleIdToken)
    {
        return new SyncRequestInfo
        {
            GooglePlayerId = googlePlayerId,
            GoogleIdToken = googleIdToken
        };
    }

    public string GameCenterPlayerId { get; private set; }
    public string FacebookUserId { get; private set; }
    public string FacebookAccessToken { get; private set; }

    public string GooglePlayerId { get; private set; }
    public string GoogleIdToken { get; private set; }
}
