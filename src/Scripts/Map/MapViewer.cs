/*
 * Start subscribes to the scroller's taps, and OnMapTapped turns a screen position into a map
 * coordinate and hands the cell under it to TapCell. DrawMissionsAndRewards puts a mission object
 * on every mission coordinate and draws the rewards, then starts the won mission's animation.
 * CoOpenCell serves both a tile opened for stamina and that won mission. While it runs,
 * isAnimating makes TapCell ignore taps.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SaveGame;
using UnityEngine;

// The map's missions and what a tap on the map does: a mission opens its battle menu, a tile next to the opened ones
// opens for stamina and gives the set's experience (it may hold a reward), an opened tile shows its reward. Opening a
// tile (or a mission won for the first time) spreads to the tiles around it one after another.
public class MapViewer : MonoBehaviour
{
    /// <summary>
    /// Seconds between the starts of two cells' animations; ten changed cells take about half a
    /// second to get going.
    /// </summary>
    private const float CellAnimationDelay = 0.05f;

    [SerializeField] private MissionPrefab missionPrefab;

    /// <summary>
    /// Set only for the run of CoOpenCell, so two openings never work out their future maps at the
    /// same time.
    /// </summary>
    private bool isAnimating;

    private static CellCollection Cells
    {
        get { return TilesStorage.Instance.CellCollection; }
    }

    private void Start()
    {
        MapController.Instance.MapScroller.Tapped += OnMapTapped;
    }

    private void OnDestroy()
    {
        // MapController clears Instance in its own OnDestroy, so it may already be null here.
        if (MapController.Instance != null)
            MapController.Instance.MapScroller.Tapped -= OnMapTapped;
    }

    public void DrawMissionsAndRewards()
    {
        var cells = Cells;
        foreach (var mission in cells.MissionCoords)
        {
            var cell = cells.GetCell(mission.Value);
            var missionObject = Instantiate(missionPrefab);
            missionObject.InitMission(mission.Value, MapController.Instance.Map.Tiles, cell.CellColor, mission.Key);
            cell.SetSpecialMapObject(missionObject);
        }
        cells.DrawRewards();

        var wonMissionId = MissionsStorage.Instance.MissionIdToGiveReward;
        var wonMission = MissionsStorage.Instance.GetMissionData(wonMissionId, false);
        var wonCell = cells.GetCellByMission(wonMissionId);
        // Only a first win on a cell not yet completed animates; MissionRewardGiven is called in
        // every case.
        if (wonMission != null && wonMission.Wins == 1 && wonCell != null && !wonCell.IsCompleted)
            StartCoroutine(CoAnimateWonMission(wonCell));
        MissionsStorage.Instance.MissionRewardGiven();
    }

    private void OnMapTapped(Vector2 screenPosition)
    {
        var coord = TileUtils.RealCoordsToMap(MapController.Instance.MainCamera, screenPosition);
        var cell = Cells.GetCell(coord);
        if (cell != null)
            TapCell(cell);
    }

    // What a tap on the cell does.
    public void TapCell(Cell cell)
    {
        // Cells of color None take no tap, and while an opening animates no cell takes one.
        if (isAnimating || cell.CellColor == Cell.Color.None)
            return;

        // Tap runs before the blocked check, so a blocked cell still gets its own tap response.
        cell.Tap();
        if (cell.CellStatus == Cell.Status.Blocked || cell.IsPermanentlyBlocked)
            return;

        if (cell.IsClickableMission)
        {
            var mission = MissionsStorage.Instance.GetMission(Cells.GetMissionIdByCoord(cell.Coord));
            MenuManager.Instance.Present<EnterTheBattleMenu>(m => m.Init(mission, false));
        }
        else if (cell.CellType == Cell.Type.None && !cell.IsCompleted && cell.CellColor == Cell.Color.PreGreen)
        {
            OpenTile(cell);
        }
        else if (cell.CellType == Cell.Type.None && cell.IsCompleted && cell.RewardStatus == Cell.Reward.Waiting)
        {
            MenuManager.Instance.Present<TileRewardMenu>(m => m.Init(cell));
        }
    }

    private void OpenTile(Cell cell)
    {
        // The cost is checked before anything is spent; without enough stamina only the stamina
        // menu opens and the tile stays closed.
        var cost = WebConfigParams.Instance.StaminaSpendTile;
        if (StaminaManager.Instance.Stamina < cost)
        {
            MenuManager.Instance.Present<StaminaMenu>();
            return;
        }

        StaminaManager.Instance.Remove(cost);
        RankStorage.Instance.AddXP(SetManager.Instance.GetExpForOpenedTile(SetManager.Instance.ActiveSet));
        cell.Viewer.SpendStamina();
        StartCoroutine(CoOpenCell(cell, () =>
        {
            // Checked after the animation has finished, when the cell already shows as opened.
            if (cell.RewardStatus == Cell.Reward.Waiting)
                MenuManager.Instance.Present<TileRewardMenu>(m => m.Init(cell));
        }));
    }

    private IEnumerator CoAnimateWonMission(Cell cell)
    {
        var missionObject = (MissionPrefab)cell.MapObject;
        missionObject.HideStars();
        yield return StartCoroutine(CoOpenCell(cell, null));
        yield return StartCoroutine(missionObject.AnimateStars());
    }

    // Works out the map after the cell is opened on a copy, then brings the cells that change to it one by one.
    private IEnumerator CoOpenCell(Cell cell, System.Action onComplete)
    {
        isAnimating = true;

        // Only the clone takes the completion, so the live cells keep their old state until each
        // is animated to its future one.
        var future = Cells.Clone();
        future.MakeCellCompleted(cell.Coord);
        if (cell.CellType == Cell.Type.Mission)
            Cells.AddTappedTileByMissionId(Cells.GetMissionIdByCoord(cell.Coord));
        else
            Cells.AddTappedTileByCoord(cell.Coord);

        var changed = new List<Cell> { cell };
        // Only cells whose color, completion, permanent block or status differ in the future map
        // animate, nearest first by squared distance, after the tapped cell. Opening (5,5), a
        // change at (6,5) has distance 1 and comes before one at (5,7) with distance 4.
        changed.AddRange(Cells.MainTiles
            .Where(c => c != cell && IsChanged(c, future.GetCell(c.Coord)))
            .OrderBy(c => (c.Coord - cell.Coord).sqrMagnitude));

        foreach (var c in changed)
        {
            c.Animate(future.GetCell(c.Coord), Cells, c == cell);
            yield return new WaitForSeconds(CellAnimationDelay);
        }

        // Once every cell has animated, the scroll zone is marked for update and the user data is
        // saved locally and on the server. Only then are taps allowed again and onComplete run.
        MapController.Instance.MapScroller.ReqireScrollZoneUpdate();
        SaveGameService.Instance.SaveUserData(GetType().Name + ".OpenCell", SaveGameService.SaveMode.LocalAndServer, false);
        isAnimating = false;

        if (onComplete != null)
            onComplete();
    }

    private static bool IsChanged(Cell cell, Cell future)
    {
        return cell.CellColor != future.CellColor || cell.IsCompleted != future.IsCompleted
            || cell.IsPermanentlyBlocked != future.IsPermanentlyBlocked || cell.CellStatus != future.CellStatus;
    }
}
