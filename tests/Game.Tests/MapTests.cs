using Headless;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The map of missions: the first mission open at the start, each next one opening as the one before is won, the tiles
// beside them opened for stamina with the rewards they hold.
public class MapTests
{
    /// <summary>
    /// A getter read on each use, never cached, so after a relaunch it gives whatever cell
    /// collection the new run holds.
    /// </summary>
    static CellCollection Cells { get { return TilesStorage.Instance.CellCollection; } }

    // Mission 1 won, as its battle records it (the battle tests play it): the map opens its cell when it loads next.
    static void WinTheFirstMission()
    {
        // The attempt is recorded before the win, as a battle records it; the win is given three
        // stars.
        MissionsStorage.Instance.AddMissionAttempt(1);
        MissionsStorage.Instance.AddMissionWin(1, 3);
    }

    /// <summary>
    /// The stars object on the mission's map cell; its activeSelf tells whether they show.
    /// </summary>
    static GameObject Stars(int missionId)
    {
        return Host.Field<EmptyStar>(Cells.GetCellByMission(missionId).MapObject, "stars").gameObject;
    }

    [Fact]
    public void MissionsOpenOneAfterAnotherAndATileBesideThemOpensForStaminaWithItsReward()
    {
        var dataPath = Host.StartToMap();
        Assert.True(Cells.GetCellByMission(1).IsClickableMission);
        Assert.False(Cells.GetCellByMission(2).IsClickableMission);
        WinTheFirstMission();

        // The new run loads the same data path, so it reads the win saved above.
        Host.Relaunch(dataPath, () =>
        {
            // The won mission's cell opens the next mission's and the tile beside the start, which holds fuel.
            Assert.True(Engine.RunUntil(() => Cells.GetCellByMission(2).IsClickableMission, 100));
            Assert.False(Cells.GetCellByMission(3).IsClickableMission);
            var tile = Cells.GetCell(0, 1);
            var stamina = StaminaManager.Instance.Stamina;
            var xp = RankStorage.Instance.XP;
            // Tapped (again, while the map moves) it opens for fuel and gives the set's experience.
            Assert.True(Engine.RunUntil(() =>
            {
                MapController.Instance.MapViewer.TapCell(tile);
                return tile.IsCompleted;
            }, 100));
            // Only the opening's cost has been taken so far; the tile's reward waits for the
            // menu's OK.
            Assert.Equal(stamina - WebConfigParams.Instance.StaminaSpendTile, StaminaManager.Instance.Stamina);
            Assert.Equal(xp + SetManager.Instance.GetExpForOpenedTile(1), RankStorage.Instance.XP);

            TileRewardMenu menu = null;
            Assert.True(Engine.RunUntil(() => (menu = MenuManager.Instance.CurrentMenu as TileRewardMenu) != null, 100));
            Host.Field<Button>(menu, "buttonOk").onClick.Invoke();
            // The OK adds the tile's 5 stamina on top of the opening's cost.
            Assert.Equal(stamina - WebConfigParams.Instance.StaminaSpendTile + 5, StaminaManager.Instance.Stamina);
            Assert.True(tile.IsCompleted);
            Assert.Equal(Cell.Reward.Collected, tile.RewardStatus);
        });
    }

    [Fact]
    public void AWonMissionsCellOpensWithItsStarsOnceNotAgainAtTheNextStart()
    {
        var dataPath = Host.StartToMap();
        WinTheFirstMission();

        Host.Relaunch(dataPath, () =>
        {
            // Right after the load the stars are hidden; they come on only as the cell's opening
            // plays.
            Assert.False(Stars(1).activeSelf);
            Assert.True(Engine.RunUntil(() => Stars(1).activeSelf, 100));
            Host.Relaunch(dataPath, () =>
            {
                // The third run finds the cell completed and its stars already showing, with no
                // opening to wait for.
                Assert.True(Cells.GetCellByMission(1).IsCompleted);
                Assert.True(Stars(1).activeSelf);
            });
        });
    }
}
