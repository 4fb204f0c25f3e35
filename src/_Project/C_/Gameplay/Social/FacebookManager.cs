/*
 * Owns one instance of each Facebook component and drives them as a group. Init initialises them
 * all, then forwards every login-session change from FbLogin to each component's OnLogin or
 * OnLogout. The static properties reach each component through the single instance. Components are
 * called in the order they were added to the list.
 */
using System.Collections.Generic;

public class FacebookManager
{
    /// <summary>
    /// Graph API prefix that FbFriends and FbLogin append endpoint paths to.
    /// </summary>
    public const string GraphUrlBase = "https://graph.facebook.com/v2.10/";

    private static FacebookManager instance = new FacebookManager();

    private FbLogin fbLogin;
    private FbFriends fbFriends;
    private FbEvents fbEvents;
    private FbPicturesStorage fbPictures;
    private FbRequests fbRequests;

    private List<FbComponent> fbComponents = new List<FbComponent>();

    private FacebookManager() {
        fbLogin = new FbLogin();
        fbFriends = new FbFriends();
        fbEvents = new FbEvents();
        fbPictures = new FbPicturesStorage();
        // FbRequests is the only component that receives this manager in its constructor.
        fbRequests = new FbRequests(this);

        // List order fixes the order of the Init, OnLogin and OnLogout calls: login first,
        // requests last.
        fbComponents.Add(fbLogin);
        fbComponents.Add(fbFriends);
        fbComponents.Add(fbEvents);
        fbComponents.Add(fbPictures);
        fbComponents.Add(fbRequests);
    }

    public static FacebookManager Instance {
        get {
            return instance;
        }
    }

    public static FbLogin FbLogin {
        get {
            return instance.fbLogin;
        }
    }

    public static FbFriends FbFriends {
        get {
            return instance.fbFriends;
        }
    }

    public static FbEvents FbEvents {
        get {
            return instance.fbEvents;
        }
    }

    public static FbPicturesStorage FbPicturesStorage {
        get {
            return instance.fbPictures;
        }
    }

    public static FbRequests FbRequests {
        get {
            return instance.fbRequests;
        }
    }

    public string AppInviteLink {
        get {
            return "https://fb.me/deadaheadtactics.example";
        }
    }

    public void Init() {
        foreach (var vComponent in fbComponents) {
            vComponent.Init();
        }

        fbLogin.SessionStateChanged += FbLogin_SessionStateChanged;
        // Replays the current state right away so components react to a session that is already
        // active; while the state is still LoggedOut, this runs every component's OnLogout once.
        FbLogin_SessionStateChanged(fbLogin.State);
    }

    /// <summary>
    /// The LoggingIn state is ignored, so components hear only about settled sessions.
    /// </summary>
    private void FbLogin_SessionStateChanged(FbLogin.LoginState state) {
        if (state == FbLogin.LoginState.LoggedOut) {
            foreach (var vComponent in fbComponents) {
                vComponent.OnLogout();
            }
        } else if (state == FbLogin.LoginState.LoggedIn) {
            foreach (var vComponent in fbComponents) {
                vComponent.OnLogin();
            }
        }
    }
}
