using System.Linq;
using Facebook.Unity;
using Headless;
using UnityEngine.UI;
using Xunit;

// The quests on the map's left panel: the daily quest and its reward, the crash quest after a run cut short; the inbox.
public class QuestTests
{
    // The quest's button shown on the left panel (a new one comes in from the side first).
    internal static QuestButton Button(BaseQuestButton.QuestType type)
    {
        // Only the first quests panel's scroll content is searched; null while the quest's button
        // is not there.
        var shown = Host.Field<ScrollRect>(MapController.Instance.QuestsPanels[0], "scrollRect").content;
        return shown.GetComponentsInChildren<QuestButton>().FirstOrDefault(b => b.Type == type);
    }

    // Taps the quest's button on the left panel once it has come, and returns the quest giver's menu it opens.
    internal static QuestUnitMenu TapQuest(BaseQuestButton.QuestType type)
    {
        // Up to 100 frames for the button to come.
        Assert.True(Engine.RunUntil(() => Button(type) != null, 100));
        Button(type).Button.onClick.Invoke();
        return MenuManager.Instance.GetMenu<QuestUnitMenu>();
    }

    [Fact]
    public void TheDailyQuestCountsTheFuelSpentAndGivesItsRewardOnce()
    {
        var path = Host.StartToMap();
        var menu = TapQuest(BaseQuestButton.QuestType.DailyQuest);
        // None of the 5 fuel spent yet; the claim button stays hidden until the count is met.
        Assert.Equal("0/5", Host.Field<TextV2>(Host.Field<ProgressBar>(menu, "progressBar"), "progressText").text);
        Assert.False(Host.Field<Button>(menu, "buttonClaim").gameObject.activeSelf);
        Host.Field<Button>(menu, "buttonClose").onClick.Invoke();

        // Going to a mission's battle takes 5 fuel (the battle itself is the battle tests' part).
        MapController.Instance.MapViewer.TapCell(TilesStorage.Instance.CellCollection.GetCellByMission(1));
        Host.Field<Button>(MenuManager.Instance.CurrentMenu, "buttonOk").onClick.Invoke();

        // The new run reads the quest's count from the save.
        Host.Relaunch(path, () =>
        {
            Host.Field<Button>(TapQuest(BaseQuestButton.QuestType.DailyQuest), "buttonClaim").onClick.Invoke();
            // The reward is 100 coins, from none at the start.
            Assert.Equal(100, MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins));
            Assert.True(Engine.RunUntil(() => Button(BaseQuestButton.QuestType.DailyQuest) == null, 100));

            // Claimed, the quest is done for the day.
            Host.Relaunch(path, () =>
            {
                // 100 frames pass without the button coming back, and no second reward is given.
                Assert.False(Engine.RunUntil(() => Button(BaseQuestButton.QuestType.DailyQuest) != null, 100));
                Assert.Equal(100, MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins));
            });
        });
    }

    [Fact]
    public void ARunCutShortBringsTheCrashQuestOnTheNextStartUntilSupportIsToldOfIt()
    {
        var path = Host.StartToMap();
        Host.Relaunch(path, () =>
        {
            // A run ended by a plain relaunch brings no crash quest.
            Assert.False(Engine.RunUntil(() => Button(BaseQuestButton.QuestType.CrashSupport) != null, 100));

            // Started again without quitting: the run before crashed.
            Host.Crash();
            Host.Relaunch(path, () =>
            {
                var menu = TapQuest(BaseQuestButton.QuestType.CrashSupport);
                Assert.True(menu.IsShowing);
                // Support is told, then the OK closes the menu and ends the quest.
                Host.Field<Button>(menu, "buttonSupport").onClick.Invoke();
                Host.Field<Button>(menu, "buttonOk").onClick.Invoke();
                Assert.False(menu.IsShowing);
                Assert.True(Engine.RunUntil(() => Button(BaseQuestButton.QuestType.CrashSupport) == null, 100));

                // Once support is told, the quest does not come back on the next start.
                Host.Relaunch(path, () => Assert.False(Engine.RunUntil(() => Button(BaseQuestButton.QuestType.CrashSupport) != null, 100)));
            });
        });
    }

    // The inbox's only opener is its button on the left panel, shown while friends' requests wait. Facebook's servers are
    // not here: signed in, the player gets no requests and sees no inbox button.
    [Fact]
    public void OfflineAPlayerSignedInToFacebookHasNoInboxButton()
    {
        // A test sign-in; the login state below shows it took.
        FB.SignInForTests("1001", "token");
        Host.StartToMap();
        Assert.Equal(FbLogin.LoginState.LoggedIn, FacebookManager.FbLogin.State);
        // 100 frames pass without the inbox button.
        Assert.False(Engine.RunUntil(() => Button(BaseQuestButton.QuestType.Inbox) != null, 100));
    }
}
