/*
 * Attaches an "Auth" object to outgoing PVP server command bodies and keeps the password that goes
 * into it, saved locally together with the leaderboard player id it was set for. HandleCommand
 * checks the "Cmd" field, then adds the stored password or, for "GetStatus" when no password is
 * held, fetches a platform identity proof (a Google ID token or a Game Center verification
 * signature) and adds that instead. Results go to the completion callback: directly for local
 * checks, and from inside the platform's callback for identity proofs. Init must run first to
 * subscribe to authentication changes, which drop the password when a different player signs in.
 */
using Leaderboards;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine;

public class PVPServerPasswordHandler : ISaveable
{
    /// <summary>
    /// Receives true when the body got an "Auth" entry, and false on any rejection or failed proof.
    /// </summary>
    public delegate void CompleteCallback(bool success);

    /// <summary>
    /// The single shared instance is created eagerly, and the private constructor prevents any
    /// other instance from being made.
    /// </summary>
    private static PVPServerPasswordHandler instance = new PVPServerPasswordHandler();

    /// <summary>
    /// Copy of password taken at a fight-begin command, so the matching fight-end command sends the
    /// same value even if password changes in between; it is kept only in memory and OnSave does
    /// not write it.
    /// </summary>
    private string savedPassword;
    private string password;
    /// <summary>
    /// Leaderboard player id that was signed in when password was last set; OnAuthenticationChanged
    /// compares it with the current id to decide whether the password still belongs to this player.
    /// </summary>
    private string userId;

    private PVPServerPasswordHandler()
    {
        savedPassword = string.Empty;
        password = string.Empty;
        userId = string.Empty;
    }

    public static PVPServerPasswordHandler Instance { get => instance; }
    /// <summary>
    /// Setting a non-empty value binds it to the current leaderboard player id; setting null or
    /// empty also clears that binding.
    /// </summary>
    public string Password
    {
        get => password;

        set
        {
            password = value;
            if (string.IsNullOrEmpty(value))
            {
                userId = string.Empty;
                Debug.Log("Password cleared.");
            }
            else
            {
                userId = LeaderboardService.Instance.PlayerId;
                Debug.Log("Password updated.");
            }
        }
    }

    /// <summary>
    /// Checks the body, removes any existing "Auth", then adds one built from the password or from
    /// a platform proof. onCompleteCallback gets false for a null body, a missing or non-string
    /// "Cmd", a non-"GetStatus" command with no password, or a failed proof.
    /// </summary>
    public void HandleCommand(JObject body, CompleteCallback onCompleteCallback)
    {
        Debug.Log("HandleCommand starts.");
        if (body == null)
        {
            Debug.LogError("Body is null.");
            onCompleteCallback(false);
            return;
        }

        JToken cmdToken = null;
        if (!body.TryGetValue("Cmd", out cmdToken) ||
            cmdToken.Type != JTokenType.String)
        {
            Debug.LogError("Cmd is broken.");
            onCompleteCallback(false);
            return;
        }

        var cmd = cmdToken.ToObject<string>();
        Debug.Log($"Cmd is {cmd}");

        // An existing "Auth" must be removed first because JObject.Add throws when the property
        // name is already present.
        if (body.TryGetValue("Auth", out cmdToken))
        {
            Debug.LogWarning("Auth already exists. Removing.");
            body.Remove("Auth");
        }

        if (!string.IsNullOrEmpty(password))
        {
            Debug.Log("Password is not empty.");
            var usedPassword = password;
            // Example: with password "A", BeginFightRoom stores "A"; if password becomes "B"
            // before EndFightRoom, the end command still sends "A". If no begin command has run
            // since startup, savedPassword is empty and an empty Pass is sent.
            if (cmd.Equals("EndFightUser") || cmd.Equals("EndFightRoom"))
            {
                usedPassword = savedPassword;
                Debug.Log("The saved password is used.");
            }

            if (cmd.Equals("BeginFightUser") || cmd.Equals("BeginFightRoom"))
            {
                savedPassword = password;
                Debug.Log("Current password saved for using in EndFightUser/EndFightRoom commands.");
            }

            body.Add("Auth", new JObject
            {
                new JProperty("Pass", usedPassword)
            });

            Debug.Log("Command successfully handled");
            onCompleteCallback(true);
        }
        else
        {
            Debug.Log("Password is empty");
            if (cmd.Equals("GetStatus"))
            {
                // The platform is picked by the leaderboard's runtime type: GooglePlayGames is
                // checked first, then IGameCenter, and any other type fails.
                var gpg = LeaderboardService.Instance.Leaderboard as GooglePlayGames;
                if (gpg != null)
                {
                    Debug.Log("Current platform is Android");
                    (LeaderboardService.Instance.Leaderboard as GooglePlayGames).
                        GetIdToken(delegate (string token)
                        {
                            if (string.IsNullOrEmpty(token))
                            {
                                Debug.LogError("Google token is not received.");
                                onCompleteCallback(false);
                            }
                            else
                            {
                                // The body needs the player's alias as well as the token, so an
                                // empty alias fails and shows a warning message.
                                if (string.IsNullOrEmpty(gpg.LocalPlayerAlias))
                                {
                                    Debug.LogError($"Google player nick is empty");
                                    WarningMessageManager.Instance.ShowMessage("Google player nick is empty.");
                                    onCompleteCallback(false);
                                    return;
                                }

                                body.Add("Auth", new JObject
                                {
                                    new JProperty("GoogleToken", token),
                                    new JProperty("Nick", gpg.LocalPlayerAlias)
                                });
                                onCompleteCallback(true);
                            }
                        });
                }
                else
                {
                    var gc = LeaderboardService.Instance.Leaderboard as IGameCenter;
                    if (gc != null)
                    {
                        // Declared null before assignment so the delegate can refer to itself and
                        // unsubscribe on its first call, which stops a later signature event from
                        // writing into this body or calling this callback again.
                        IGameCenter.IdentityVerificationSignatureGeneratedCallbackIos identityVerificationSignatureGeneratedCallback = null;
                        identityVerificationSignatureGeneratedCallback = delegate (bool success, string publicKeyUrl, string signatureBase64, string saltBase64, ulong timestamp)
                        {
                            gc.IdentityVerificationSignatureGeneratedIos -= identityVerificationSignatureGeneratedCallback;
                            if (success)
                            {
                                Debug.Log("Verification signature successfully generated.");

                                body.Add("Auth", new JObject
                                {
                                    new JProperty("Bid", "com.torralio.DeadAheadTactics"),
                                    new JProperty("Url", publicKeyUrl),
                                    new JProperty("Sig", signatureBase64),
                                    new JProperty("Slt", saltBase64),
                                    new JProperty("Ts", timestamp),
                                    new JProperty("Id", gc.LocalPlayerId),
                                    new JProperty("Nick", gc.LocalPlayerAlias)
                                });
                                onCompleteCallback(true);
                            }
                            else
                            {
                                Debug.LogError("Verification failed.");
                                onCompleteCallback(false);
                            }
                        };

                        // The handler subscribes before requesting the signature, because a result
                        // raised during GenerateIdentityVerificationSignature would be missed if
                        // it subscribed afterwards.
                        gc.IdentityVerificationSignatureGeneratedIos += identityVerificationSignatureGeneratedCallback;
                        gc.GenerateIdentityVerificationSignature();
                    }
                    else
                    {
                        Debug.LogError("Unknown platform. Gpg and gc both are null");
                        onCompleteCallback(false);
                    }
                }
            }
            else
            {
                Debug.LogError("Only \"GetStatus\" command may take empty password.");
                onCompleteCallback(false);
                return;
            }
        }
    }

    /// <summary>
    /// Each call adds another subscription, so calling it twice runs OnAuthenticationChanged twice
    /// per change.
    /// </summary>
    public void Init()
    {
        LeaderboardService.Instance.AuthenticationChanged += OnAuthenticationChanged;
    }

    /// <summary>
    /// Clears the password only while a player is signed in whose id differs from userId; a
    /// sign-out leaves it in place. Example: password set while X was signed in, then Y signs in,
    /// so password and userId become empty.
    /// </summary>
    private void OnAuthenticationChanged()
    {
        if (LeaderboardService.Instance.IsAuthenticated &&
            !string.Equals(userId, LeaderboardService.Instance.PlayerId))

        {
            password = string.Empty;
            userId = string.Empty;
        }
    }

    #region ISaveable implementation

    /// <summary>
    /// Writes only to the local saver, under keys prefixed with the class name; the server saver is
    /// not used.
    /// </summary>
    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        saverLocal.SaveItem(GetType().Name + ".password", password);
        saverLocal.SaveItem(GetType().Name + ".userId", userId);
    }

    /// <summary>
    /// Clears password and userId before loading; savedPassword is not touched.
    /// </summary>
    void ISaveable.CleanupBeforeOnLoad()
    {
        password = string.Empty;
        userId = string.Empty;
    }

    /// <summary>
    /// Missing keys load as empty strings, which HandleCommand treats as having no password.
    /// </summary>
    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        password = loaderLocal.LoadItem(GetType().Name + ".password", string.Empty);
        userId = loaderLocal.LoadItem(GetType().Name + ".userId", string.Empty);
    }

    #endregion ISaveable implementation
}
