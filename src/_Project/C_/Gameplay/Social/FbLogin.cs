/*
 * Wraps the Facebook SDK login. Init selects the production or test app and starts the SDK, and
 * the login methods move State through LoggedOut, LoggingIn and LoggedIn, raising
 * SessionStateChanged on each change. InitCompleted is raised once, from the first accepted SDK
 * init callback. A fresh login and CheckFBAccessTokenValidity both confirm the token against the
 * Graph API, and a rejected token logs the player out. Token, user id, name and picture URL read
 * as empty strings while the SDK reports no login.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Facebook.Unity;
using Facebook.Unity.Settings;
using Facebook.Unity.Editor;
using Facebook.Unity.Editor.Dialogs;

public class FbLogin : FbComponent
{
    public const string ProviderName = "graph.facebook.com";

    private LoginState state;

    /// <summary>
    /// Set once the state first leaves LoggedOut; from then on OnInitComplete returns early, so a
    /// late SDK init callback cannot override the session state.
    /// </summary>
    private bool ignoreInitCallback;
    private bool didRaiseInitCompletedEvent;

    /// <summary>
    /// Guards CheckFBAccessTokenValidity against overlapping checks; TokenValidateRequest sets and
    /// clears it.
    /// </summary>
    private bool isValidateTokenRequestActive;

    private string name;
    private string pictureUrl;

    public event Action InitCompleted = () => { };

    public event Action<LoginState> SessionStateChanged = a => { };

    public FbLogin() {
    }

    public string AccessToken { get { return FB.IsLoggedIn ? Facebook.Unity.AccessToken.CurrentAccessToken.TokenString : string.Empty; } }

    public string UserId { get { return FB.IsLoggedIn ? Facebook.Unity.AccessToken.CurrentAccessToken.UserId : string.Empty; } }

    public string UserName { get { return FB.IsLoggedIn ? name : string.Empty; } }

    public string UserPictureUrl { get { return FB.IsLoggedIn ? pictureUrl : string.Empty; } }

    public LoginState State {
        get {
            return state;
        }

        // Assigning the current value is a no-op, so subscribers hear only real changes.
        private set {
            if (state == value) {
                return;
            }

            Debug.Log(this + ".SessionStateChanged " + value + (value == LoginState.LoggedIn ? " userId " + UserId : string.Empty));

            state = value;

            if (value != LoginState.LoggedOut) {
                ignoreInitCallback = true;
            }

            SessionStateChanged(value);
        }
    }

    public override void Init() {
        // The SDK is not initialised on the Windows standalone player; OnInitComplete is never
        // called there, so InitCompleted is never raised.
        if (Application.platform == RuntimePlatform.WindowsPlayer) {
            Debug.LogWarning(this + ".Init, WindowsPlayer, return");
            return;
        }

        Mode mode = Game.IsProduction ? Mode.Production : Mode.Test;
        // Production uses the first app entry in the Facebook settings, and test uses the second.
        FacebookSettings.SelectedAppIndex = mode == Mode.Production ? 0 : 1;

        string appId = FacebookSettings.AppId;

        Debug.Log(this + string.Format(".Init {0} appId={1}", mode, appId));

        string loginUrl = mode == Mode.Production ? "http://auth.example/fb/loginquarantineprod.php" : "http://auth.example/fb/loginquarantinetest2.php";
        // Login page used by the SDK's editor mock login dialog for the chosen mode.
        MockLoginDialog.LoginUrl = loginUrl;

        // Where the SDK throws NotImplementedException, the exception is logged and nothing
        // further is initialised.
        try {
            FB.Init(appId, null, FacebookSettings.Cookie, FacebookSettings.Logging, FacebookSettings.Status, FacebookSettings.Xfbml, FacebookSettings.FrictionlessRequests, null, "en_US", OnHideUnity, OnInitComplete);
        } catch (NotImplementedException e) {
            Debug.LogWarning(e.Message + e.StackTrace);
        }
    }

    private void OnInitComplete() {
        if (ignoreInitCallback) {
            return;
        }

        Debug.Log(this + ".OnInitComplete");

        // Adopts a session the SDK already reports as logged in at init.
        if (FB.IsLoggedIn && State == LoginState.LoggedOut) {
            State = LoginState.LoggedIn;
        }

        if (!didRaiseInitCompletedEvent) {
            didRaiseInitCompletedEvent = true;
            InitCompleted();
        }
    }

    /// <summary>
    /// The callback gets false when a check is already running, true when there is no token to
    /// check, and otherwise the check's result.
    /// </summary>
    public void CheckFBAccessTokenValidity(System.Action<bool> callback) {
        if (isValidateTokenRequestActive) {
            if (callback != null) {
                callback(false);
            }

            return;
        }

        if (string.IsNullOrEmpty(AccessToken)) {
            Debug.Log("Facebook Access Token is empty. Skip checking");

            if (callback != null) {
                callback(true);
            }

            return;
        }

        Game.Instance.StartCoroutine(TokenValidateRequest(callback));
    }

    private IEnumerator TokenValidateRequest(System.Action<bool> callback) {
        string requestUrl = FacebookManager.GraphUrlBase + "app?access_token=" + AccessToken;

        using (UnityWebRequest webRequest = new UnityWebRequest(requestUrl)) {
            webRequest.timeout = 10;
            webRequest.method = UnityWebRequest.kHttpVerbGET;
            webRequest.downloadHandler = new DownloadHandlerBuffer();

            isValidateTokenRequestActive = true;

            yield return webRequest.SendWebRequest();

            if (webRequest == null) {
                yield break;
            }

            bool isValid = webRequest.responseCode == 200L;

            // Code 0 means no response: the token is reported invalid to the callback, but the
            // player stays logged in.
            if (webRequest.responseCode == 0L) {
                Debug.Log("Facebook Access Token check could not reach the server: " + webRequest.error);
            } else if (!isValid) {
                Debug.Log("Facebook Access Token Is NOT Valid. Logout! Error Result: " + webRequest.downloadHandler.text);
                // Any other non-200 code counts as a rejected token.
                Logout();
            } else {
                Debug.Log("Facebook Access Token Is Valid!");
            }

            isValidateTokenRequestActive = false;

            if (callback != null) {
                callback(isValid);
            }
        }
    }

    public void LoginWithDefaultReadPermissions() {
        LoginWithReadPermissions(new string[] {
            "public_profile",
            "email",
            "user_friends"
        });
    }

    public void LoginWithReadPermissions(IEnumerable<string> permissions) {
        // Before SDK init, the call is ignored and the state is unchanged.
        if (!FB.IsInitialized) {
            return;
        }

        State = LoginState.LoggingIn;

        FB.LogInWithReadPermissions(permissions, OnLoginCompleted);
    }

    public void Logout() {
        FB.LogOut();
        State = LoginState.LoggedOut;

        name = null;
        pictureUrl = null;
    }

    public enum LoginState
    {
        LoggedOut = 0,
        LoggingIn = 1,
        LoggedIn = 2
    }

    private void OnLoginCompleted(ILoginResult result) {
        string token = string.Empty;

        if (result != null && result.AccessToken != null) {
            token = result.AccessToken.TokenString;
        }

        Debug.Log(this + ".OnLoginCompleted hasToken=" + !string.IsNullOrEmpty(token));
        HandleResult(result);

        // An SDK error is shown to the player unless the login was cancelled.
        if (result != null && !result.Cancelled && !string.IsNullOrEmpty(result.Error)) {
            NativeAlert.Instance.Show(result.Error, null, null, null, false);
        }

        if (result.Cancelled) {
            State = LoginState.LoggedOut;
        } else {
            // Non-cancelled results, including errors, are validated, and afterwards the state
            // follows FB.IsLoggedIn whatever the check returned. Starting the coroutine directly
            // skips the busy check in CheckFBAccessTokenValidity but still sets its flag.
            Game.Instance.StartCoroutine(TokenValidateRequest(
                isValid => {
                    State = FB.IsLoggedIn ? LoginState.LoggedIn : LoginState.LoggedOut;
                }
            ));
        }
    }

    private void OnHideUnity(bool isUnityShown) {
        Debug.Log(this + ".OnHideUnity isUnityShown: " + isUnityShown);
    }

    /// <summary>
    /// Only logs the result, choosing the first that applies: error, cancelled, success with a
    /// body, or empty.
    /// </summary>
    private void HandleResult(IResult result) {
        if (result == null) {
            Debug.Log(this + ": Null Response");
            return;
        }

        if (!string.IsNullOrEmpty(result.Error)) {
            Debug.Log(this + " error: " + result.Error);
        } else if (result.Cancelled) {
            Debug.Log(this + ": Cancelled Response: " + result.RawResult);
        } else if (!string.IsNullOrEmpty(result.RawResult)) {
            Debug.Log(this + ": Success Response: " + result.RawResult);
        } else {
            Debug.Log(this + ": Empty Response");
        }
    }

    public enum Mode
    {
        Test = 0,
        Production = 1
    }
}
