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
        Assert.Equal("", LeaderboardService.Instance.PlayerId);

        // The profile's achievements ask for the platform's sign-in: Play Games has no login view here, so a warning.
        var profile = MenuManager.Instance.Present<ProfileMenu>();
        Engine.RunFrame();
        Host.Field<GreenButton>(profile, "buttonAchievements").onClick.Invoke();
        Assert.Contains(log, l => l.StartsWith("WarningMessageManager.ShowMessage"));
        Assert.DoesNotContain(log, l => l.StartsWith("Social.ShowAchievementsUI"));

        // The weekly event's Facebook button: the login dialog fails offline, the error is shown, the player stays out.
        FacebookManager.FbLogin.LoginWithDefaultReadPermissions();
        Assert.True(Engine.RunUntil(() => FacebookManager.FbLogin.State == FbLogin.LoginState.LoggedOut, 100));
        Assert.Contains(log, l => l.Contains("NativeAlert.show"));
    }

    [Fact]
    public void SignedInPlayerIsSeenByTheLeaderboardAndFacebook()
    {
        var token = "e30." + Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"sub\":\"sub-7\"}")).TrimEnd('=') + ".sig";
        GoogleSignIn.SignInForTests("g-7", "Ann", token);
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
        var profile = MenuManager.Instance.Present<ProfileMenu>();
        Engine.RunFrame();
        Host.Field<GreenButton>(profile, "buttonAchievements").onClick.Invoke();
        Assert.Contains("Social.ShowAchievementsUI", log);

        // The friends list needs Facebook's servers: it fails offline, and the player has no list, nothing loading.
        FacebookManager.FbFriends.LoadFriendList();
        Assert.True(FacebookManager.FbFriends.IsLoadingFriendList);
        Assert.True(Engine.RunUntil(() => !FacebookManager.FbFriends.IsLoadingFriendList, 600));
        Assert.False(FacebookManager.FbFriends.HasFriendList);

        // Signing out of Play Games is seen by the leaderboard.
        LeaderboardService.Instance.Logout();
        Assert.False(LeaderboardService.Instance.IsAuthenticated);
        Assert.Contains(log, l => l.Contains("\"event\":\"Auth\",\"userId\":\"\""));
    }
}
