using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Facebook.Unity;
using Google;
using Headless;
using Leaderboards;
using UnityEngine;
using Xunit;

public class SocialTests
{
    static List<string> Log()
    {
        var log = new List<string>();
        // Keeps only the message text of everything logged from here on.
        Application.logMessageReceived += (message, stack, type) => log.Add(message);
        return log;
    }

    [Fact]
    public void SignedOutByDefaultAndOfflineLoginFailsThroughTheSdk()
    {
        Host.StartToMap();
        var log = Log();
        Assert.Equal(FbLogin.LoginState.LoggedOut, FacebookManager.FbLogin.State);
        Assert.False(LeaderboardService.Instance.IsAuthenticated);
        // Not signed in, the player ID is empty.
        Assert.Equal("", LeaderboardService.Instance.PlayerId);

        // The profile's achievements ask for the platform's sign-in: Play Games has no login view here, so a warning.
        var profile = Host.OpenProfile();
        Host.Field<GreenButton>(profile, "buttonAchievements").onClick.Invoke();
        Assert.Contains(log, l => l.StartsWith("WarningMessageManager.ShowMessage"));
        // The warning comes in place of the achievements screen, never with it.
        Assert.DoesNotContain(log, l => l.StartsWith("Social.ShowAchievementsUI"));

        // The weekly event's Facebook button: the login dialog fails offline, the error is shown, the player stays out.
        FacebookManager.FbLogin.LoginWithDefaultReadPermissions();
        Assert.True(Engine.RunUntil(() => FacebookManager.FbLogin.State == FbLogin.LoginState.LoggedOut, 100));
        Assert.Contains(log, l => l.Contains("NativeAlert.show"));
    }

    // A Google account's ID token (a JWT whose payload holds "sub").
    static readonly string Token = "e30." + Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"sub\":\"sub-7\"}")).TrimEnd('=') + ".sig";

    [Fact]
    public void SignedInPlayerIsSeenByTheLeaderboardAndFacebook()
    {
        // The accounts are signed in before the launch, so the game finds them already signed in
        // when it starts.
        GoogleSignIn.SignInForTests("g-7", "Ann", Token);
        FB.SignInForTests("fb-7", "fb-token");
        Social.SignInForTests(true);
        Host.StartToMap();
        var log = Log();

        Assert.True(LeaderboardService.Instance.IsAuthenticated);
        Assert.Equal("g-7", LeaderboardService.Instance.PlayerId);
        Assert.Equal("Ann", LeaderboardService.Instance.PlayerAlias);
        Assert.Equal("sub-7", LeaderboardService.Instance.GoogleSub);
        Assert.Equal(FbLogin.LoginState.LoggedIn, FacebookManager.FbLogin.State);
        Assert.Equal("fb-7", FacebookManager.FbLogin.UserId);

        // Signed in, the achievements button shows the platform's achievements.
        var profile = Host.OpenProfile();
        Host.Field<GreenButton>(profile, "buttonAchievements").onClick.Invoke();
        Assert.Contains("Social.ShowAchievementsUI", log);

        // The friends list needs Facebook's servers: it fails offline, and the player has no list, nothing loading.
        FacebookManager.FbFriends.LoadFriendList();
        Assert.True(FacebookManager.FbFriends.IsLoadingFriendList);
        // The request fails offline; allow up to 600 frames for the loading to end.
        Assert.True(Engine.RunUntil(() => !FacebookManager.FbFriends.IsLoadingFriendList, 600));
        Assert.False(FacebookManager.FbFriends.HasFriendList);

        // Signing out of Play Games is seen by the leaderboard.
        LeaderboardService.Instance.Logout();
        Assert.False(LeaderboardService.Instance.IsAuthenticated);
        // Signing out logs an Auth event with an empty user ID.
        Assert.Contains(log, l => l.Contains("\"event\":\"Auth\",\"userId\":\"\""));
    }

    // The map's Google Play button, marked while signed out, signs in with Play Games' account chooser: cancelled with no
    // account on the device, the player stays out; with one, the leaderboard sees the player and the mark goes.
    [Fact]
    public void TheGooglePlayButtonSignsInThroughTheLeaderboard()
    {
        Host.StartToMap();
        var panel = MenuManager.Instance.BottomButtonsPanel;
        var button = Host.Field<UnityEngine.UI.Button>(panel, "googlePlayButton");
        var mark = Host.Field<RectTransform>(panel.UpgradeNotification, "googlePlayNotification").gameObject;
        Assert.True(mark.activeSelf);
        button.onClick.Invoke();
        Engine.RunUntil(() => false, 5);
        // With no account, the chooser is cancelled within these 5 frames.
        Assert.False(LeaderboardService.Instance.IsAuthenticated);
        Assert.True(mark.activeSelf);

        GoogleSignIn.SignInForTests("g-7", "Ann", Token);
        button.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => LeaderboardService.Instance.IsAuthenticated, 5));
        Assert.Equal("sub-7", LeaderboardService.Instance.GoogleSub);
        Assert.False(mark.activeSelf);
    }
}
