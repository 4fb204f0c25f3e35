using System.Collections.Generic;
using Headless;
using UnityEngine;
using Xunit;

public class AdsTests
{
    // Three won missions, as the battle's victory records them, and the map loaded again as after the battle.
    static void WinThreeMissionsAndBackToTheMap()
    {
        // Each mission gets one win with 1 star, the same record the battle's victory leaves.
        for (var id = 1; id <= 3; id++)
            MissionsStorage.Instance.AddMissionWin(id, 1);
        SceneSwitcher.Instance.LoadScene("Map");
        Assert.True(Engine.RunUntil(Host.MapLoaded, 600));
        // Runs exactly 30 frames, because the condition is never true, so the map's start-up
        // logic, including any break ad, has had its turn.
        Engine.RunUntil(() => false, 30);
    }

    [Fact]
    public void OnTheDeviceHereTheAdPluginIsNotSupportedSoNoVideo()
    {
        Host.StartToMap();
        var started = new List<AdManager.Zone>();
        AdManager.Instance.AdStarted += started.Add;

        // On this platform no ad plugin manager is created, so every zone below has to fail
        // without starting a video.
        Assert.Null(AdManager.Instance.UnityAdsManager);
        Assert.False(AdManager.Instance.ShowAd(AdManager.Zone.CoinsQuest));
        WinThreeMissionsAndBackToTheMap();
        var video = SpecialQuestManager.Instance.CoinsVideo;
        Assert.False(video.CheckVideoAvailability(true));
        video.PlayVideo();
        Engine.RunUntil(() => false, 100);
        Assert.False(video.IsWaitingForClaim);
        Assert.Empty(started);
    }

    [Fact]
    public void InTheEditorTheFakeNetworkPlaysTheVictoryBreakAndARewardedVideo()
    {
        Host.StartToMap(platform: RuntimePlatform.WindowsEditor);
        var started = new List<AdManager.Zone>();
        AdManager.Instance.AdStarted += started.Add;
        Assert.True(AdManager.Instance.IsAdAvailable(AdManager.Zone.VictoryBreak));

        // The break comes on the map after the configured number of wins (3), then not again before three more.
        WinThreeMissionsAndBackToTheMap();
        Assert.Equal(new[] { AdManager.Zone.VictoryBreak }, started);
        // Loading the map again after only three wins must not bring a second break.
        SceneSwitcher.Instance.LoadScene("Map");
        Assert.True(Engine.RunUntil(Host.MapLoaded, 600));
        Assert.Single(started);

        // With three stars the coins video opens; watched to the end, its reward waits to be claimed, then is given.
        var video = SpecialQuestManager.Instance.CoinsVideo;
        // Availability is polled for up to 1000 frames, because the fake network can report the
        // video some frames after the map loads.
        Assert.True(Engine.RunUntil(() => video.CheckVideoAvailability(false), 1000));
        video.PlayVideo();
        Assert.True(Engine.RunUntil(() => video.IsWaitingForClaim, 600));
        var coins = MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins);
        var reward = video.ClaimReward(false);
        Assert.True(reward.Currencies[InGameCurrencies.Coins] > 0);
        // Claiming adds exactly the reward's coins, no more and no less.
        Assert.Equal(coins + reward.Currencies[InGameCurrencies.Coins], MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins));
    }
}
