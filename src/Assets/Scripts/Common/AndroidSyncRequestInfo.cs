/// <summary>
/// Carries a Google ID token alongside the Google player ID and Facebook credentials that the base
/// sync request holds.
/// </summary>
public class AndroidSyncRequestInfo : SyncRequestInfo {

    public AndroidSyncRequestInfo(string googlePlayerId, string googleIdToken, string facebookUserId, string facebookAccessToken) : base(googlePlayerId, facebookUserId, facebookAccessToken) {
        GoogleIdToken = googleIdToken;
    }
  
    public string GoogleIdToken    { get; private set; }
}
