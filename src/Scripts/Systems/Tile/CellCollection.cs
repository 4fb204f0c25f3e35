/*
 * Holds one set's tile map keyed by grid coordinate, the ordered record of tapped tiles and the
 * coordinates of collected rewards. ClearCells loads the map from a text resource the first time
 * and resets it; InitStartingCell and MakeCellCompleted then push colour and block changes outward
 * through neighbouring cells using the recursive DoAroundCellAction and FinishCellAction. Tapped
 * tiles are stored either as mission ids or as raw coordinates, and OnSave and OnLoad write and
 * read them as space-separated strings. FindClickableMissionIds replays every tap on a clone, so
 * the live cells are not disturbed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SaveGame;
using UnityEngine;

public class CellCollection
{
    /// <summary>
    /// Holds either a mission id or a tile coordinate in two ints; the mission form stores
    /// int.MinValue in y as its marker.
    /// </summary>
    public struct TappedTileInfo
    {
        int x, y;

        public TappedTileInfo(int missionId)
        {
            x = missionId;
            // IsMission tests for this value, so MissionId and TileCoord are only meaningful for
            // the matching form.
            y = int.MinValue;
        }

        public TappedTileInfo(Vector2 tileCoord)
        {
            // The casts truncate, so a coordinate of (3.7, 2.2) is stored as 3 and 2.
            x = (int)tileCoord.x;
            y = (int)tileCoord.y; 
        }

        public bool IsMission
        {
            get { return y == int.MinValue; }
        }

        public int MissionId
        {
            get { return x; }
        }

        public Vector2 TileCoord
        {
            get { return new Vector2(x, y); }
        }

        public override string ToString()
        {
            // Gives "[Mission 5]" for a mission entry and "Tile" followed by the vector text for a
            // coordinate entry.
            return string.Format("[{0} {1}]", IsMission ? "Mission" : "Tile", IsMission ? MissionId.ToString() : TileCoord.ToString());
        }
    }

    /// <summary>
    /// In DoAroundCellAction, Block and Unblock act on all eight neighbours and PaintAround
    /// recolours them, while PaintAcross reaches only the four orthogonal neighbours (see
    /// AcrossCondition).
    /// </summary>
    private enum AroundMode { Block, Unblock, PaintAround, PaintAcross }

    private Vector2 startingTile;
    private Dictionary<Vector2, Cell> mainTiles = new Dictionary<Vector2, Cell>();
    private List<TappedTileInfo> tappedTiles = new List<TappedTileInfo>();
    private List<Vector2> collectedRewardTiles = new List<Vector2>();
    /// <summary>
    /// Keyed by mission id, so every loop over it runs in ascending id order; clones receive the
    /// same list object, not a copy.
    /// </summary>
    private SortedList<int, Vector2> missionCoords = new SortedList<int, Vector2>();
    private List<PermanentlyBlockedCellGroup> blockedGroups;
    private bool isMapGenerating;
    private int setId;

    public CellCollection(int setId, SortedList<int, Vector2> missionCoords, List<PermanentlyBlockedCellGroup> blockedGroups)
    {
        this.setId = setId;
        this.missionCoords = missionCoords;
        this.blockedGroups = blockedGroups;
    }

    public bool IsMapGenerating
    {
        get
        {
            return isMapGenerating;
        }
        set
        {
            // Setting the current value again does nothing, so MapDrawingFinished runs only when
            // the flag actually changes from true to false.
            if (isMapGenerating == value)
            {
                return;
            }
            isMapGenerating = value;
            if (!value)
            {
                MapDrawingFinished();
            }
        }
    }

    public IEnumerable<Cell> MainTiles
    {
        get { return mainTiles.Values; }
    }

    /// <summary>
    /// Each mission entry is resolved to its coordinate during enumeration; an id missing from
    /// missionCoords throws partway through the loop.
    /// </summary>
    public IEnumerable<Vector2> TappedTiles
    {
        get
        {
            foreach (var t in tappedTiles)
            {
                if (t.IsMission)
                {
                    if (!missionCoords.ContainsKey(t.MissionId))
                    {
                        throw new InvalidOperationException("Not found mission for tappedTiles. MissionId: " + t.MissionId);
                    }
                    yield return missionCoords[t.MissionId];
                }
                else
                {
                    yield return t.TileCoord;
                }
            }
        }
    }

    public IEnumerable<TappedTileInfo> RawTappedTiles
    {
        get { return tappedTiles; }
    }

    public Vector2 StartingTile
    {
        get { return startingTile; }
    }

    public IEnumerable<KeyValuePair<int, Vector2>> MissionCoords
    {
        get { return missionCoords; }
    }

    /// <summary>
    /// Cells and the tapped list are copied, but missionCoords and blockedGroups are passed by
    /// reference, and collectedRewardTiles is not copied, so the clone starts with an empty reward
    /// list.
    /// </summary>
    public CellCollection Clone()
    {
        var clone = new CellCollection(setId, missionCoords, blockedGroups);
        clone.mainTiles = new Dictionary<Vector2, Cell>(mainTiles.Count);
        foreach (var pair in mainTiles)
        {
            clone.mainTiles.Add(pair.Key, pair.Value.Clone());
        }
        clone.tappedTiles = new List<TappedTileInfo>(tappedTiles);

        clone.startingTile = startingTile;

        return clone;
    }

    /// <summary>
    /// Only saverServer is written. Missions are written as their id and tiles as "x:y", so taps on
    /// mission 7, then tile (3,4), then mission 12 are saved as "7 3:4 12". Collected rewards use
    /// "x*y".
    /// </summary>
    public void OnSave(ISaver saverLocal, ISaver saverServer, int setNumber)
    {
        var saveString = string.Join(
            " ",
            tappedTiles
            .Select(i => i.IsMission ? i.MissionId.ToString() : (i.TileCoord.x + ":" + i.TileCoord.y))
            .ToArray());
        saverServer.SaveItem("TilesStorage.TappedTiles.Set" + setNumber, saveString);

        saverServer.SaveItem("TilesStorage.CollectedRewardTiles.Set" + setNumber,
            string.Join(" ", collectedRewardTiles.Select(t => t.x + "*" + t.y).ToArray())
            );
    }

    /// <summary>
    /// Reverses the OnSave format: a token without ':' is a mission id, a token with exactly one
    /// ':' is a coordinate, and anything else throws. Entries go through the Add methods, so
    /// duplicates are dropped and unknown mission ids are skipped with a warning.
    /// </summary>
    public void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer, int setNumber)
    {
        tappedTiles.Clear();
        var allTappedTilesString = loaderServer.LoadItem("TilesStorage.TappedTiles.Set" + setNumber, string.Empty);
        var tappedTilesStrings = allTappedTilesString.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var tst in tappedTilesStrings)
        {
            var coords = tst.Split(':');
            if (coords.Length == 1)
            {
                AddTappedTileByMissionId(Convert.ToInt32(coords[0]));
            }
            else if (coords.Length == 2)
            {
                AddTappedTileByCoord(new Vector2(Convert.ToInt32(coords[0]), Convert.ToInt32(coords[1])));
            }
            else
            {
                throw new Exception("TilesStorage.TappedTiles: " + tst);
            }
        }

        collectedRewardTiles.Clear();
        allTappedTilesString= loaderServer.LoadItem("TilesStorage.CollectedRewardTiles.Set" + setNumber, string.Empty);
        var rewardTilesStrings = allTappedTilesString.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
        foreach (var rtp in rewardTilesStrings)
        {
            var coords = rtp.Split('*');
            int x = Convert.ToInt32(coords[0]);
            int y = Convert.ToInt32(coords[1]);
            collectedRewardTiles.Add(new Vector2(x, y));
        }
    }

    /// <summary>
    /// Keeps each coordinate only once; a linear scan checks for it.
    /// </summary>
    public void AddCollectedRewardTileCoord(Vector2 coord)
    {
        if(!collectedRewardTiles.Contains(coord))
            collectedRewardTiles.Add(coord);
    }

    /// <summary>
    /// The map is loaded only on the first call. Every cell is then cleared and the permanent
    /// blocks are reapplied, so each replay starts from the same base state.
    /// </summary>
    public void ClearCells()
    {
        LoadMapTilesFromFile();
        foreach (var mt in mainTiles.Values)
        {
            mt.Clear();
        }

        InitBlockedGroups();
    }

    /// <summary>
    /// The start cell is raised to PreGreen and then runs the same neighbour propagation that a tap
    /// would trigger.
    /// </summary>
    public void InitStartingCell()
    {
        var cell = GetCell(StartingTile);
        cell.ForceUpdateColor(Cell.Color.PreGreen, this);
        DoCellAction(cell);
    }

    /// <summary>
    /// Mission entries are resolved to their coordinate. A coordinate entry that lands on a
    /// mission's tile is ignored, so a mission is completed only through its id form.
    /// </summary>
    public void MakeCellCompleted(TappedTileInfo tappedTileInfo)
    {
        Vector2 coord;

        if (tappedTileInfo.IsMission)
        {
            GetCoordForMission(tappedTileInfo.MissionId, out coord);
        }
        else
        {
            coord = tappedTileInfo.TileCoord;
            int missionId;
            if (GetMissionIdByCoord(coord, out missionId))
            {
                return;
            }
        }

        MakeCellCompleted(coord);
    }

    public void MakeCellCompleted(Vector2 coord)
    {
        Cell cell = GetCell(coord);
        MakeCellCompleted(cell);
    }

    /// <summary>
    /// DoCellAction runs before and after MarkAsTapped. The first pass propagates the cell's state
    /// before the tap, and the second takes whatever branch the cell's IsCompleted now selects.
    /// </summary>
    public void MakeCellCompleted(Cell cell)
    {
        if (cell == null)
        {
            return;
        }

        DoCellAction(cell);
        cell.MarkAsTapped(this);
        DoCellAction(cell);
    }

    private void DoCellAction(Cell cell)
    {
        // Plain cells block their neighbours while uncompleted and run FinishCellAction once
        // completed; other cell types act only when completed, painting their orthogonal
        // neighbours PreGreen.
        switch (cell.CellType)
        {
            case Cell.Type.None:
                if (cell.IsCompleted)
                {
                    FinishCellAction(cell);
                }
                else
                {
                    DoAroundCellAction(AroundMode.Block, cell);
                }
                break;
            default:
                if (cell.IsCompleted)
                {
                    DoAroundCellAction(AroundMode.PaintAcross, cell, Cell.Color.PreGreen);
                }
                break;
        }
    }

    /// <summary>
    /// Returns the neighbours it acted on, scanned column by column from (x-1, y-1) to (x+1, y+1),
    /// or null for PaintAcross without a colour. Nested calls continue only while the colour tests
    /// pass, such as a neighbour still being below PreGreen in Block mode. The comparisons and
    /// cellColor - 1 depend on the numeric order of Cell.Color.
    /// </summary>
    private Queue<Cell> DoAroundCellAction(AroundMode mode, Cell cell, Cell.Color cellColor = Cell.Color.None)
    {
        // FinishCellAction always passes Green, so the queue it dequeues from is never this null.
        if (mode == AroundMode.PaintAcross && cellColor == Cell.Color.None)
        {
            return null;
        }

        var x = cell.X;
        var y = cell.Y;

        if (mode == AroundMode.Block)
        {
            // The centre is raised to PreGreen before its neighbours are visited, so their own
            // Block pass can skip it through the check against PreGreen.
            cell.ForceUpdateColor(Cell.Color.PreGreen, this);
        }

        Queue<Cell> cells = new Queue<Cell>();

        for (var i = x - 1; i <= x + 1; ++i)
        {
            for (var j = y - 1; j <= y + 1; ++j)
            {
                var newCell = GetCell(i, j);
                // Positions off the map and the centre cell itself are skipped.
                if (newCell == null || (i == x && j == y))
                {
                    continue;
                }

                if (AcrossCondition(mode, cell, i, j))
                {
                    cells.Enqueue(newCell);
                    switch (mode)
                    {
                        case AroundMode.Block:
                            newCell.Block(cell.Coord, this, IsMapGenerating);
                            // A plain neighbour gets its surrounding ring painted Black; any other
                            // neighbour still below PreGreen carries the block one step further.
                            if (newCell.CellType == Cell.Type.None)
                            {
                                DoAroundCellAction(AroundMode.PaintAround, newCell, Cell.Color.Black);
                            }
                            else if (newCell.CellColor < Cell.Color.PreGreen)
                            {
                                DoAroundCellAction(AroundMode.Block, newCell);
                            }
                            break;
                        case AroundMode.Unblock:
                            newCell.Unblock(cell.Coord, this);
                            break;
                        case AroundMode.PaintAround:
                            // Non-plain neighbours take any colour, while plain ones are
                            // recoloured only when the colour is Black.
                            if (newCell.CellType != Cell.Type.None || cellColor == Cell.Color.Black)
                            {
                                newCell.UpdateColor(cellColor, this);
                            }
                            break;
                        case AroundMode.PaintAcross:
                            // Spreading continues only when UpdateColor reports true. The
                            // surrounding ring gets the colour one step lower, so painting
                            // PreGreen across gives the next ring the value just below PreGreen.
                            if (newCell.UpdateColor(cellColor, this))
                            {
                                // A plain tile that reached PreGreen but not Green starts its own
                                // block around itself.
                                if (newCell.CellType == Cell.Type.None && cellColor == Cell.Color.PreGreen
                                    && newCell.CellColor != Cell.Color.Green)
                                {
                                    DoAroundCellAction(AroundMode.Block, newCell);
                                }
                                DoAroundCellAction(AroundMode.PaintAround, newCell, cellColor - 1);
                            }
                            break;
                    }
                }
            }
        }

        return cells;
    }

    /// <summary>
    /// Acts in two stages. First every neighbour is unblocked, for a plain cell, or the orthogonal
    /// neighbours are painted Green. Then each returned neighbour is handled once: plain ones at
    /// PreGreen block around themselves, and others at PreGreen or above paint across. Neighbours
    /// reached in the second stage are not added back to the queue.
    /// </summary>
    private void FinishCellAction(Cell cell)
    {
        var firstMode = (cell.CellType == Cell.Type.None) ? AroundMode.Unblock : AroundMode.PaintAcross;
        Queue<Cell> cells = DoAroundCellAction(firstMode, cell, Cell.Color.Green);
        while (cells.Count > 0)
        {
            var newCell = cells.Dequeue();
            switch (newCell.CellType)
            {
                case Cell.Type.None:
                    if (newCell.CellColor == Cell.Color.PreGreen)
                    {
                        DoAroundCellAction(AroundMode.Block, newCell);
                    }
                    break;
                default:
                    if (newCell.CellColor >= Cell.Color.PreGreen)
                    {
                        DoAroundCellAction(AroundMode.PaintAcross, newCell, Cell.Color.PreGreen);
                    }
                    break;
            }
        }
    }

    private bool AcrossCondition(AroundMode mode, Cell cell, int i, int j)
    {
        // Around (5,5), only (4,5), (6,5), (5,4) and (5,6) pass in PaintAcross mode; the diagonals
        // fail both equalities.
        return mode == AroundMode.PaintAcross ? (i == cell.X || j == cell.Y) : true;
    }

    public void AddTappedTileByCoord(Vector2 tileCoord)
    {
        // A coordinate already recorded as a tile entry is not added again, so the first tap's
        // position in the order is kept.
        bool alreadyIn = tappedTiles.Any(i => !i.IsMission && i.TileCoord == tileCoord);
        if (!alreadyIn)
        {
            tappedTiles.Add(new TappedTileInfo(tileCoord));
        }
    }

    public void AddTappedTileByMissionId(int missionId)
    {
        // An id missing from missionCoords is dropped with a warning, so the next OnSave no longer
        // contains it.
        if (!missionCoords.ContainsKey(missionId))
        {
            Debug.LogWarning("Not found mission for tapped tile, missionId: " + missionId + ". Ignore this, if mission was deleted in map editor. Tapped tile will not be added. This message should appear only once.");
            return;
        }

        bool alreadyIn = tappedTiles.Any(i => i.IsMission && i.MissionId == missionId);
        if (!alreadyIn)
        {
            tappedTiles.Add(new TappedTileInfo(missionId));
        }
    }

    /// <summary>
    /// Loading happens only while the map is empty, so later ClearCells calls reuse the same Cell
    /// objects. Only the first line is read: two start coordinates followed by "x y level" triples,
    /// so "0 0 1 2 3" sets the start to (0,0) and adds cell (1,2) at level 3. A missing resource
    /// logs an error and leaves the map empty.
    /// </summary>
    private void LoadMapTilesFromFile()
    {
        if (mainTiles.Count > 0)
        {
            return;
        }

        TextAsset asset = Resources.Load(string.Format("Sets/{0}/map", setId)) as TextAsset;
        if (asset == null)
        {
           Debug.LogError("Cannot load map for set " + setId);
           return;
        }
        
        string[] lines = asset.text.Split('\n');
        if (lines.Length > 0)
        {
            var fragments = lines[0].Split(' ');
            const int startIndex = 2;
            startingTile = new Vector2(Convert.ToInt32(fragments[0]), Convert.ToInt32(fragments[1]));
            for (var i = startIndex; i < fragments.Length - 1; i += 3)
            {
                var x = Convert.ToInt32(fragments[i]);
                var y = Convert.ToInt32(fragments[i + 1]);
                var level = Convert.ToInt32(fragments[i + 2]);
                var cell = new Cell(x, y, level);
                mainTiles.Add(new Vector2(x, y), cell);
            }
        }

        // Each mission coordinate is expected to exist on the map, because the result of GetCell
        // is used without a null check.
        foreach (var missionCoord in missionCoords.Values)
        {
            var cell = GetCell(missionCoord);
            cell.UpdateType(Cell.Type.Mission);
        }
    }

    public void DrawRewards()
    {
        DrawRewardsTiles();
        DrawRewardsMissions();
    }

    private void DrawRewardsTiles()
    {
        // Reward positions come from the global TilesStorage for this set. A reward off the map
        // throws; collected rewards are marked as collected and the rest get their icon.
        var rewards = TilesStorage.Instance.GetRewardsForSet(setId);
        foreach (var reward in rewards)
        {
            var cell = GetCell(reward.X, reward.Y);
            if (cell == null)
            {
                throw new Exception("Cell not found for set reward set: " + reward.Set + "; X: " + reward.X + "; Y: " + reward.Y);
            }

            cell.SetReward(QuestReward.Parse(reward.UnparsedQuestReward,null));

            if (collectedRewardTiles.Contains(cell.Coord))
                cell.MarkAsRewardCollected();
            else
                cell.UpdateRewardIcon();
        }
    }

    private void DrawRewardsMissions()
    {
        // Mission tiles should have small rewards icon
        var cells = TilesStorage.Instance.CellCollection;
        // Both the mission coordinates and the cells are read through the collection held by
        // TilesStorage.Instance, not through this instance's fields.
        foreach (var mission in cells.MissionCoords)
        {
            var cell = cells.GetCell(mission.Value);
            if (cell == null)
            {
                throw new Exception("Cell not found for mission id: " + mission.Key + "; X: " + mission.Value.x + "; Y: " + mission.Value.y);
            }

            cell.UpdateRewardIcon();
        }
    }

    public Cell GetCellByMission(int missionId)
    {
        Vector2 coord;
        if (GetCoordForMission(missionId, out coord))
        {
            return GetCell(coord);
        }

        return null;
    }

    public Cell GetCell(int x, int y)
    {
        return GetCell(new Vector2(x, y));
    }

    public Cell GetCell(Vector2 coord)
    {
        Cell cell;
        mainTiles.TryGetValue(coord, out cell);

        return cell;
    }

    /// <summary>
    /// A cell counts as visible when it exists on the map and its colour is anything other than
    /// None.
    /// </summary>
    public bool IsCellVisible(Vector2 coord)
    {
        var cell = GetCell(coord);
        if (cell == null)
        {
            return false;
        }

        return cell.CellColor != Cell.Color.None;
    }

    public bool GetCoordForMission(int missionId, out Vector2 coord)
    {
        return missionCoords.TryGetValue(missionId, out coord);
    }

    /// <summary>
    /// Picks the mission with the largest y, and among equal y values the lowest id, because the
    /// SortedList is iterated in ascending order. Max throws when there are no missions.
    /// </summary>
    public Vector2 GetCoordForHighestMission()
    {
        float highestCoord = missionCoords.Max(x => x.Value.y);
        return missionCoords.First(x => x.Value.y == highestCoord).Value;
    }

    /// <summary>
    /// Scans missions in ascending id order and returns the first one at the coordinate; missionId
    /// is -1 when none matches.
    /// </summary>
    public bool GetMissionIdByCoord(Vector2 coord, out int missionId)
    {
        foreach (var pair in missionCoords)
        {
            if (pair.Value == coord)
            {
                missionId = pair.Key;
                return true;
            }
        }

        missionId = -1;
        return false;
    }

    public int GetMissionIdByCoord(Vector2 coord)
    {
        int missionId;
        if (GetMissionIdByCoord(coord, out missionId))
        {
            return missionId;
        }

        throw new InvalidOperationException("Mission not found at coord " + coord);
    }

    /// <summary>
    /// Coordinates in a group that are not on the map are logged and skipped.
    /// </summary>
    private void InitBlockedGroups()
    {
        foreach (var pair in blockedGroups)
        {
            foreach (var coord in pair.Coords)
            {
                var cell = GetCell(coord);
                if (cell == null)
                {
                    Debug.LogWarning("cell not found " + coord);
                    continue;
                }
                cell.PermanentlyBlock();
            }
        }
    }

    /// <summary>
    /// A group is released only when the coordinate is one of its neighbours and every one of those
    /// neighbours that exists on the map is Green; neighbours off the map do not hold the group
    /// back.
    /// </summary>
    public void CheckBlockedGroups(Vector2 coord)
    {
        foreach (var pair in blockedGroups)
        {
            if (pair.Neighbours.Contains(coord))
            {
                if (IsAllNeighboursAreGreen(pair.Neighbours))
                {
                    UnblockGroup(pair.Coords);
                }
            }
        }
    }

    private bool IsAllNeighboursAreGreen(List<Vector2> neighbours)
    {
        foreach (var coord in neighbours)
        {
            var cell = GetCell(coord);
            if (cell != null && cell.CellColor != Cell.Color.Green)
            {
                return false;
            }
        }
        return true;
    }

    private void UnblockGroup(List<Vector2> group)
    {
        foreach (var coord in group)
        {
            var cell = GetCell(coord); 
            if (cell != null)
            {
                cell.PermanentlyUnBlock(this);
            }
        }
    }

    /// <summary>
    /// Besides direct calls, this runs when IsMapGenerating is switched from true to false.
    /// </summary>
    public void MapDrawingFinished()
    {
        foreach (var c in MainTiles)
        {
            c.MapDrawingFinished();
        }
        UpdateShadows();
    }

    public void UpdateShadows()
    {
        // Shadows are refreshed only for cells that are visible.
        foreach (var cell in MainTiles.Where(c => c.CellColor != Cell.Color.None))
        {
            UpdateShadows(cell);
        }
    }

    public void UpdateShadows(Cell cell)
    {
        // The true flag goes with the down-left neighbour and false with the down-right; each
        // shadow is turned on when that neighbour is not visible.
        cell.Viewer.SetShadowEnabled(true, !IsCellVisible(TileUtils.GetDownLeftCoord(cell.Coord)));
        cell.Viewer.SetShadowEnabled(false, !IsCellVisible(TileUtils.GetDownRightCoord(cell.Coord)));
    }

    public IEnumerable<int> FindClickableMissionIds()
    {
        // Because this is an iterator, the clone and the replay happen only when enumeration
        // starts. The clone already has cells, so ClearCells inside the replay resets them without
        // reloading the file.
        var copy = Clone();
        copy.ReplayTappedTiles();

        foreach (var pair in copy.missionCoords)
        {
            int missionId = pair.Key;
            var cell = copy.GetCellByMission(missionId);
            if (cell.IsClickableMission)
            {
                yield return missionId;
            }
        }
    }

    private void ReplayTappedTiles()
    {
        // The order matters: reset the cells, seed the starting cell, then apply the taps in the
        // order they were recorded, which is the same path that built the live state.
        ClearCells();
        InitStartingCell();
        foreach (var tile in tappedTiles)
        {
            MakeCellCompleted(tile);
        }
    }
}
