using System.Collections.Generic;
using Headless;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests
{
    static Toggle SoundToggle(ProfileMenu profile)
    {
        // The toggle sits inside a prefab instance; GetInstance gives the Toggle on it.
        return Host.Field<PrefabInstance>(profile, "soundToggle").GetInstance<Toggle>();
    }

    // The profile's sound and music toggles and the player's name, then quit from the quit menu's Yes (the back key on the
    // profile's privacy screen asks it): the next run has them.
    [Fact]
    public void SettingsAndNameAreKeptAcrossRunsAfterQuit()
    {
        var dataPath = Host.StartToMap();
        var profile = Host.OpenProfile();
        Assert.True(SoundToggle(profile).isOn);
        SoundToggle(profile).isOn = false;
        Host.Field<PrefabInstance>(profile, "musicToggle").GetInstance<Toggle>().isOn = false;
        // Setting isOn writes to the local save at once, before any quit.
        Assert.False(Settings.Instance.LocalSave.IsSoundOn);
        Assert.False(Settings.Instance.LocalSave.IsMusicOn);

        Host.Field<Button>(profile, "buttonEdit").onClick.Invoke();
        // One frame for the keyboard to open.
        Engine.RunFrame();
        Assert.True(Keyboard.IsOpen);
        Keyboard.Submit("Zed");
        // A few frames for the submitted name to be applied.
        Engine.RunUntil(() => false, 3);
        Assert.Equal("Zed", Settings.Instance.PlayerName);

        Host.Field<GreenButton>(profile, "buttonPrivacy").onClick.Invoke();
        // Back on the privacy screen presents the quit menu.
        Assert.IsType<PrivacyAcceptMenu>(MenuManager.Instance.CurrentMenu).OnBackKeyPressed();
        var quit = MenuManager.Instance.GetMenu<QuitConfirmMenu>();
        Assert.True(quit.IsShowing);
        Host.Field<GreenButton>(quit, "buttonYes").onClick.Invoke();
        // The quit is only requested here.
        Assert.True(Engine.QuitRequested);
        // The local save is on disk once quit is chosen, for the next run to read.
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(dataPath, "savegame", "local.json")));

        Host.Relaunch(dataPath, () =>
        {
            var again = Host.OpenProfile();
            // The sound is checked through the toggle, the music through the save.
            Assert.False(SoundToggle(again).isOn);
            Assert.False(Settings.Instance.LocalSave.IsMusicOn);
            Assert.Equal("Zed", Host.Field<TextV2>(again, "playerName").text);
        });
    }

    // Consent: a fresh device is asked at the start and the map loads once it is given (Host.StartToMap ticks the box and
    // taps OK), and not asked again; the profile's privacy button opens it to withdraw, asked again with the box ticked
    // only, back there asks to quit; quitting without it, the next start asks again.
    [Fact]
    public void PrivacyConsentIsAskedAtTheStartWithdrawnAndKept()
    {
        var dataPath = Host.StartToMap();
        // A fresh device is asked.
        Assert.True(Program.PrivacyAsked);
        Assert.Equal(PrivacyManager.State.AcceptedByUser, PrivacyManager.Instance.PrivacyState);
        // No menu is left once consent is given.
        Assert.Null(MenuManager.Instance.CurrentMenu);

        Host.Relaunch(dataPath, () =>
        {
            // The next start does not ask.
            Assert.False(Program.PrivacyAsked);
            Host.Field<GreenButton>(Host.OpenProfile(), "buttonPrivacy").onClick.Invoke();
            var accept = Assert.IsType<PrivacyAcceptMenu>(MenuManager.Instance.CurrentMenu);
            Host.Field<GreenButton>(accept, "buttonWithdraw").onClick.Invoke();
            var withdraw = (PrivacyWithdrawMenu)MenuManager.Instance.CurrentMenu;
            // Yes withdraws: the state is back to NeedAccept and the same accept menu shows again.
            Host.Field<GreenButton>(withdraw, "buttonYes").onClick.Invoke();
            Assert.Equal(PrivacyManager.State.NeedAccept, PrivacyManager.Instance.PrivacyState);
            Assert.Same(accept, MenuManager.Instance.CurrentMenu);
            // OK with only the box ticked does not accept again.
            Host.Field<GreenButton>(accept, "buttonOk").onClick.Invoke();
            Assert.Equal(PrivacyManager.State.NeedAccept, PrivacyManager.Instance.PrivacyState);

            // Back here asks to quit.
            accept.OnBackKeyPressed();
            var quit = MenuManager.Instance.GetMenu<QuitConfirmMenu>();
            Assert.True(quit.IsShowing);
            Host.Field<GreenButton>(quit, "buttonYes").onClick.Invoke();
            Assert.True(Engine.QuitRequested);
        });
        // That run quit without consent, so the next start asks again.
        Host.Relaunch(dataPath, () => Assert.True(Program.PrivacyAsked));
    }

    // The profile's language button, then German in the list: the map reloads and its texts are German, on the next run too.
    [Fact]
    public void ChangingTheLanguageChangesTheTexts()
    {
        var dataPath = Host.StartToMap();
        Host.Field<Button>(Host.OpenProfile(), "languageButton").onClick.Invoke();
        var menu = MenuManager.Instance.GetMenu<LanguageSelectMenu>();
        // Three frames for the list's panels to be built.
        Engine.RunUntil(() => false, 3);
        var panels = Host.Field<List<LanguageSelectPanel>>(menu, "panels");
        // Eight languages are offered.
        Assert.Equal(8, panels.Count);
        Host.Field<Button>(panels.Find(p => p.LanguageCode == LocalizationManager.LanguageCode.de), "button").onClick.Invoke();

        Assert.True(Engine.RunUntil(() => LocalizationManager.Instance.CurrentLanguage == LocalizationManager.Language.German, 100));
        // The map reloads; 600 frames for it to load with no menu left open.
        Assert.True(Engine.RunUntil(() => Host.MapLoaded() && MenuManager.Instance.CurrentMenu == null, 600));
        Assert.Equal("Datenschutz", Host.Field<GreenButton>(Host.OpenProfile(), "buttonPrivacy").Text.text);
        // The German texts are kept on the next run.
        Host.Relaunch(dataPath, () => Assert.Equal("Sprache", Host.Field<TextV2>(Host.OpenProfile(), "languageText").text));
    }

    // Taps the left panel's rate button once it has come: it presents the rate menu.
    static RateGameMenu TapRate()
    {
        Assert.True(Engine.RunUntil(() => QuestTests.Button(BaseQuestButton.QuestType.RateGame) != null, 100));
        QuestTests.Button(BaseQuestButton.QuestType.RateGame).Button.onClick.Invoke();
        return Assert.IsType<RateGameMenu>(MenuManager.Instance.CurrentMenu);
    }

    // After five wins the game asks to be rated (the quests panel's button presents the menu): "later" asks again after
    // five more, "rate" opens the store's review page and the game asks no more, on the next run too.
    [Fact]
    public void TheGameAsksToBeRatedAfterFiveWins()
    {
        var dataPath = Host.StartToMap();
        var log = new List<string>();
        // Every log message is kept; the rate button's OpenURL shows up there.
        Application.logMessageReceived += (message, stack, type) => log.Add(message);
        for (var i = 0; i < 4; i++)
            MissionsStorage.Instance.AddMissionWin(1, 1);
        Assert.False(RateGame.Instance.NeedRate);
        // The fifth win asks for a rating.
        MissionsStorage.Instance.AddMissionWin(1, 1);
        Assert.True(RateGame.Instance.NeedRate);

        var menu = TapRate();
        Host.Field<Button>(menu, "buttonClose").onClick.Invoke();
        // The close button is "later": no asking until five more wins.
        Assert.False(RateGame.Instance.NeedRate);
        Assert.True(Engine.RunUntil(() => QuestTests.Button(BaseQuestButton.QuestType.RateGame) == null, 100));
        for (var i = 0; i < 5; i++)
            MissionsStorage.Instance.AddMissionWin(1, 1);
        Assert.True(RateGame.Instance.NeedRate);

        menu = TapRate();
        Host.Field<Button>(menu, "buttonRate").onClick.Invoke();
        // The rate button opens the store's review address.
        Assert.Contains("Application.OpenURL " + PlatformConstants.WriteReviewAddress, log);
        MissionsStorage.Instance.AddMissionWin(1, 1);
        // Once rated, further wins ask no more.
        Assert.False(RateGame.Instance.NeedRate);
        // Nor does the next run.
        Host.Relaunch(dataPath, () => Assert.False(RateGame.Instance.NeedRate));
    }
}
