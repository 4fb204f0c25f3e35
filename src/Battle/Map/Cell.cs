/*
 * Models one map tile: its grid position, mission or non-mission type, a color that advances None
 * → Black → PreGreen → Green, a reward state, and the coordinates of the cells currently blocking
 * it. Color changes go through InternalUpdateColor, which caps permanently blocked cells at
 * PreGreen, asks the CellCollection to recheck blocked groups when a cell turns Green, and pushes
 * the result to the attached viewer and special map object. Block and Unblock maintain the blocker
 * list, and the cell counts as Blocked while that list is non-empty. Clone copies logical state
 * without view objects, and Animate copies another cell's logical state onto this one and
 * refreshes its visuals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Shop;
using UnityEngine;

public class Cell
{
    public enum Type
    {
        Mission,
        None,
    }

    public enum Status
    {
        Free,
        Blocked
    }

    /// <summary>
    /// Member order matters: UpdateColor, InternalUpdateColor and IsClickableMission compare values
    /// with &lt; and &gt;=, so the members must stay in ascending progress order.
    /// </summary>
    public enum Color
    {
        None = 0,
        Black,
        PreGreen,
        Green
    }

    public enum Reward
    {
        None,
        Waiting,
        Collected
    }

    public enum VisualCellReward
    {
        None,
        
        OneItem,
        TwoItems,
        ThreeItems,

        Case,
        Fuel
    }

    private int x, y;
    private int tileId;
    private Type cellType = Type.None;
    private Color cellColor;
    private Reward rewardStatus;
    private bool isCompleted;
    private bool isPermanentlyBlocked;
    private CellViewer cellViewer;
    private QuestReward cellReward;
    private SpecialMapObject specialMapObject;

    /// <summary>
    /// Block refuses duplicates, so each blocker coordinate appears at most once; an empty list is
    /// what makes CellStatus report Free.
    /// </summary>
    private List<Vector2> blockedBy = new List<Vector2>();
    
    public Cell(int x, int y, int tileId)
    {
        this.x = x;
        this.y = y;
        this.tileId = tileId;
    }

    public int X { get { return x;} }
    public int Y { get { return y;} }
    public Vector2 Coord { get { return new Vector2(x, y);} }
    public int TileId { get { return tileId;} }
    public bool IsCompleted { get { return isCompleted;} }
    public bool IsPermanentlyBlocked { get { return isPermanentlyBlocked; } }
    public Type CellType { get { return cellType; } }
    public Color CellColor { get { return cellColor; } }
    public Reward RewardStatus { get { return rewardStatus; } }
    public Status CellStatus { get { return blockedBy.Count == 0 ? Status.Free : Status.Blocked; } }
    public CellViewer Viewer { get { return cellViewer; } }
    public QuestReward CellReward { get { return cellReward; } }
    public SpecialMapObject MapObject { get { return specialMapObject; } }
    public IEnumerable<Vector2> BlockedBy { get { return blockedBy; } }
    /// <summary>
    /// Each blocker is expressed relative to this cell, e.g. a cell at (3,4) blocked by (4,4)
    /// yields the offset (1,0).
    /// </summary>
    public IEnumerable<Vector2> BlockedByOffsets { 
        get { 
            return blockedBy.Select(b => b - Coord);
        } 
    }
    /// <summary>
    /// True only for mission cells at PreGreen or Green; None and Black missions are not clickable.
    /// </summary>
    public bool IsClickableMission { get { return cellType == Type.Mission && !(cellColor < Color.PreGreen); } }

    public Cell Clone()
    {
        // Reward and rewardStatus are not copied, so the clone starts with no reward and
        // Reward.None.
        var newCell = new Cell(x, y, tileId);
        newCell.cellType = cellType;
        newCell.cellColor = cellColor;
        newCell.isCompleted = isCompleted;
        newCell.isPermanentlyBlocked = isPermanentlyBlocked;

        // evaluate separately
        newCell.cellViewer = null;
        newCell.specialMapObject = null;

        // A fresh list, so blocking or unblocking the clone leaves the original's blockers
        // untouched.
        newCell.blockedBy = new List<Vector2>(blockedBy);
        
        return newCell;
    }
    
    public void SetViewer(CellViewer cellViewer)
    {
        this.cellViewer = cellViewer;
    }

    public void SetReward(QuestReward cellReward)
    {
        // A cell holds at most one reward; a second assignment throws instead of replacing it.
        if (this.cellReward != null)
            throw new InvalidOperationException("this.cellReward != null");
        
        this.cellReward = cellReward;
        
        // A cell already marked Collected keeps that status rather than returning to Waiting.
        if (rewardStatus != Reward.Collected)
            rewardStatus = Reward.Waiting;
    }

    public void UpdateRewardIcon()
    {
        if (CellType == Type.Mission)
            UpdateRewardIconForMission();
        else
            UpdateRewardIconForNonMission();
    }

    private void UpdateRewardIconForMission()
    {
        // Mission cells take their icon from the mission's possible reward, looked up through the
        // global storages by coordinate, not from cellReward.
        var missionId = TilesStorage.Instance.CellCollection.GetMissionIdByCoord(Coord);
        var mission = MissionsStorage.Instance.GetMission(missionId);
        var reward = MissionsStorage.Instance.CalcPossibleMissionReward(mission);
            
        // Null slots are skipped; e.g. two items and one currency give 3, which maps to
        // ThreeItems, while 0 leaves None.
        var itemsCount = reward.Items.Count(i => i != null) + reward.Currencies.Count(c => c != null);
        
        var visualRewardState = VisualCellReward.None;
        if (itemsCount == 1)
            visualRewardState = VisualCellReward.OneItem;
        else if (itemsCount == 2)
            visualRewardState = VisualCellReward.TwoItems;
        else if (itemsCount >= 3)
            visualRewardState = VisualCellReward.ThreeItems;
        
        if (cellViewer != null)
            cellViewer.UpdateRewardIcon(visualRewardState);    
    }

    private void UpdateRewardIconForNonMission()
    {
        var visualRewardState = VisualCellReward.None;

        if (cellReward != null)
        {
            // Items, car parts and paints take priority; Fuel and Case are shown only when that
            // sum is 0. Example: no items, stamina 5 gives Fuel; no items, no stamina, packs
            // summing to 2 gives Case.
            if (cellReward.TotalItemsAndCarPartsCount + cellReward.TotalPaints >= 3)
                visualRewardState = VisualCellReward.ThreeItems;
            else if (cellReward.TotalItemsAndCarPartsCount + cellReward.TotalPaints == 2)
                visualRewardState = VisualCellReward.TwoItems;
            else if (cellReward.TotalItemsAndCarPartsCount + cellReward.TotalPaints == 1)
                visualRewardState = VisualCellReward.OneItem;
            else if (cellReward.Stamina > 0)
                visualRewardState = VisualCellReward.Fuel;
            else if (cellReward.Packs.Sum(i => i.Value) > 0)
                visualRewardState = VisualCellReward.Case;
        }        
        
        if (cellViewer != null)
            cellViewer.UpdateRewardIcon(visualRewardState);
    }

    public void MarkAsRewardCollected()
    {
        rewardStatus = Reward.Collected;

        UpdateRewardIcon();
    }

    public void SetSpecialMapObject(SpecialMapObject specialMapObject)
    {
        // Only one map object per cell; DestroyMapObject must run before another can be set.
        if (this.specialMapObject != null)
            throw new InvalidOperationException();
        
        this.specialMapObject = specialMapObject;
    }

    public void DestroyMapObject()
    {
        if (specialMapObject != null)
        {
            // The reference is dropped after destroying the GameObject so SetSpecialMapObject can
            // be called again.
            GameObject.Destroy(specialMapObject.gameObject);
            specialMapObject = null;
        }
    }

    public void UpdateType(Type cellType)
    {
        this.cellType = cellType;
    }

    /// <summary>
    /// Returns the tile to a fresh state while keeping its position, tile id and cellType, and
    /// destroys its viewer and map object.
    /// </summary>
    public void Clear()
    {
        cellColor = Color.None;
        rewardStatus = Reward.None;
        isCompleted  = false;
        isPermanentlyBlocked = false;
        
        
        if (cellViewer != null)
        {
            cellViewer.Destroy();
            cellViewer = null;
        }

        cellReward = null;

        DestroyMapObject();

        blockedBy.Clear();
    }

    public void ForceUpdateColor(Color cellColor, CellCollection cellCollection)
    {
        InternalUpdateColor(cellColor, cellCollection);
    }

    /// <summary>
    /// Unknown coordinates are ignored. The color changes only when the last blocker goes, and it
    /// bypasses UpdateColor's no-downgrade check. Example: blocked by A and B, Unblock(A) leaves it
    /// Blocked; Unblock(B) turns it Green, or PreGreen for a mission.
    /// </summary>
    public void Unblock(Vector2 blockingCellCoord, CellCollection cellCollection)
    {
        if (blockedBy.Contains(blockingCellCoord) == false)
            return;

        blockedBy.Remove(blockingCellCoord);
        if (blockedBy.Count > 0)
            return;
        
        InternalUpdateColor(cellType == Type.Mission ? Color.PreGreen : Color.Green, cellCollection);
    }
    
    public void Block(Vector2 blockingCellCoord, CellCollection cellCollection, bool isMapGenerating)
    {
        // don't block green cells
        if (cellColor == Color.Green)
            return;
     
        // don't allow mission cells to be blocked
        if (cellType == Type.Mission)
            return;
        
        // don't block cells twice by the same cell
        if (blockedBy.Contains(blockingCellCoord) == true)
            return;

        blockedBy.Add(blockingCellCoord);
        // Adding a blocker forces PreGreen even on a None or Black cell.
        InternalUpdateColor(Color.PreGreen, cellCollection);
    }

    public void MapDrawingFinished()
    {
        if (cellViewer != null)
            cellViewer.MapDrawingFinished();
    }

    /// <summary>
    /// Only sets the flag; the PreGreen cap takes effect on the next InternalUpdateColor call.
    /// </summary>
    public void PermanentlyBlock()
    {
        isPermanentlyBlocked = true;
    }

    public void PermanentlyUnBlock(CellCollection cellCollection)
    {
        isPermanentlyBlocked = false;
        // Forced Green, which also triggers CheckBlockedGroups around this cell.
        InternalUpdateColor(Color.Green, cellCollection);  
    }          

    /// <summary>
    /// Only moves color forward. It returns false when the requested color is not higher or the
    /// cell has blockers, and true when the color was applied. Example: Black asked for PreGreen
    /// returns true; Green asked for PreGreen returns false.
    /// </summary>
    public bool UpdateColor(Color cellColor, CellCollection cellCollection)
    {
        if (this.cellColor >= cellColor)
            return false;
        
        if (CellStatus == Status.Blocked)
            return false;
        
        InternalUpdateColor(cellColor, cellCollection);

        return true;
    }    

    private void InternalUpdateColor(Color cellColor, CellCollection cellCollection)
    {
        // Permanently blocked cells never exceed PreGreen; this early return skips
        // CheckBlockedGroups and the map object update, and refreshes the locked cover instead.
        if (isPermanentlyBlocked && cellColor >= Color.PreGreen)
        {
            this.cellColor = Color.PreGreen;

            if (cellViewer != null)
            {
                cellViewer.UpdateColor();
                cellViewer.UpdateLockedCover();
            }
            
            return;
        }
        
        this.cellColor = cellColor;

        if (cellColor == Color.Green)
            // какая-то из окружающих ячеек стала зеленой, 
            // нужно проверить все окружающие ячейки, не получилась ли группа заблокированных ячеек
            cellCollection.CheckBlockedGroups(Coord);
        
        if (cellViewer != null)
            cellViewer.UpdateColor();
        
        if (specialMapObject != null)
            specialMapObject.UpdateByColor(cellColor);
    }
    
    /// <summary>
    /// Cells at None ignore taps. Blocked cells show a localized warning, or stay silent when
    /// permanently blocked. Free cells forward the tap to their map object.
    /// </summary>
    public void Tap()
    {
        if (cellColor == Color.None)
            return;

        if (cellViewer != null)
            cellViewer.Jump(true);
        
        if (CellStatus == Status.Blocked)
        {
            if (IsPermanentlyBlocked)
            {
                return;
            }
                        
            var text = LocalizationManager.Instance.Get("gui.map.tile.locked.warning.onclick");
            WarningMessageManager.Instance.ShowMessage(text);
            return;
        }
        
        if (specialMapObject != null)
            specialMapObject.Tap();
    }
  
    public void MarkAsTapped(CellCollection cellCollection)
    {
        // isCompleted makes repeated taps no-ops, so a tile is recorded in the collection only
        // once.
        if (isCompleted)
            return;
        
        isCompleted = true;

        if (cellType == Type.Mission)
        {
            // Mission tiles are recorded by mission id, other tiles by coordinate.
            var missionId = cellCollection.GetMissionIdByCoord(Coord);
            cellCollection.AddTappedTileByMissionId(missionId);
        }
        else                 
            cellCollection.AddTappedTileByCoord(Coord);
    
        // Forced Green, though a permanently blocked cell is still capped at PreGreen.
        InternalUpdateColor(Color.Green, cellCollection);
    }          

    public void Animate(Cell futureCell, CellCollection cellCollection, bool jump)
    {
        
        // State is copied directly rather than through InternalUpdateColor, so no blocked-group
        // check runs here.
        cellColor = futureCell.cellColor;
        isCompleted = futureCell.isCompleted;
        isPermanentlyBlocked = futureCell.isPermanentlyBlocked;
        blockedBy.Clear();
        blockedBy.AddRange(futureCell.blockedBy);
        // cellViewer is used without a null check, so a viewer must be attached before Animate is
        // called.
        cellViewer.UpdateColor();
        
        if (specialMapObject != null)
            specialMapObject.UpdateByColor(cellColor);
        
        // Shadows are recalculated across the collection after this cell's color changes.
        cellCollection.UpdateShadows();

        if (jump)
            cellViewer.Jump(false);
        
        UpdateRewardIcon();

        MapDrawingFinished();
    }
}
