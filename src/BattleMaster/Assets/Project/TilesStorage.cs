/*
 * Singleton store for map data across eight sets: mission centre coordinates and permanently
 * blocked cell groups read once from text resources, one CellCollection per set built during
 * save-game loading, and tile rewards parsed from a key/value dictionary. Init must run before
 * OnLoad, because OnLoad indexes missionCoords and blockedGroups by set and passes them into each
 * new CellCollection. The CellCollection property returns the active set's collection, and the
 * border, free-tile and random-coordinate helpers all work on that one.
 */
using EasyMobile.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TilesStorage : CommonReader, SaveGame.ISaveable
{
    /// <summary>
    /// Sentinel returned by GetRandomFreeCoord when no free tile is in range.
    /// </summary>
    public static readonly Vector2 FAILCOORD = new Vector2(-999, -999);
    private static TilesStorage instance = new TilesStorage();
    private SortedList<int, CellCollection> cellCollections;

    /// <summary>
    /// Keyed by set number, then by mission id, giving the mission's map coordinate.
    /// </summary>
    private SortedList<int, SortedList<int, Vector2>> missionCoords =
        new SortedList<int, SortedList<int, Vector2>>(8);

    private SortedList<int, List<PermanentlyBlockedCellGroup>> blockedGroups =
        new SortedList<int, List<PermanentlyBlockedCellGroup>>();

    private Dictionary<int, List<TileRewardData>> tileRewards = new Dictionary<int, List<TileRewardData>>();

    private TilesStorage() : base(string.Empty)
    {
    }

    public static TilesStorage Instance
    {
        get { return instance; }
    }

    public CellCollection CellCollection
    {
        // The SortedList indexer throws if the active set has no entry, for example before OnLoad
        // has filled cellCollections.
        get { return cellCollections[SetManager.Instance.ActiveSet]; }
    }

    public void Init()
    {
        // loads once per app launch, even if we return to lobby
        LoadAllMissions();
        LoadPermanentlyBlockedGroups();
    }

    /// <summary>
    /// Searches the 7 by 7 square around the mission's coordinate: centre (10,4) covers x 7..13 and
    /// y 1..7, returning FAILCOORD if no cell there is free.
    /// </summary>
    private Vector2 CreateTileCoords(Cell.Type tileType, int mission)
    {
        Vector2 center;
        CellCollection.GetCoordForMission(mission, out center);

        var xrange = new Vector2(center.x - 3, center.x + 3);
        var yrange = new Vector2(center.y - 3, center.y + 3);
        return GetRandomFreeCoord(xrange, yrange);
    }

    public IEnumerable<int> GetMissions(int set)
    {
        // Throws for a set that LoadAllMissions did not add.
        return missionCoords[set].Keys;
    }

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        // Sets 1 to 8 are saved, so OnLoad must have created every one of them first.
        for (int set = 1; set <= 8; ++set)
        {
            var collection = cellCollections[set];
            collection.OnSave(saverLocal, saverServer, set);
        }
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
        // Starting from an empty list lets OnLoad Add each set without a duplicate-key exception.
        cellCollections = new SortedList<int, CellCollection>(8);
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        for (int set = 1; set <= 8; ++set)
        {
            // Each collection receives its set's mission coordinates and blocked groups loaded by
            // Init.
            var collection = new CellCollection(set, missionCoords[set], blockedGroups[set]);
            collection.OnLoad(loaderLocal, loaderServer, set);
            cellCollections.Add(set, collection);
        }
    }

    public Vector2 GetMapHorizontalBorders()
    {
        var tiles = CellCollection.MainTiles;

        // A cell's horizontal position is proportional to X - Y, so the min and max over coloured
        // cells give the leftmost and rightmost columns; Min throws if no cell has a colour.
        int lowestCellXYDiff = tiles.Where(c => c.CellColor != Cell.Color.None).Min(t => t.X - t.Y);
        int highestCellXYDiff = tiles.Where(c => c.CellColor != Cell.Color.None).Max(t => t.X - t.Y);

        // First may return an uncoloured cell with the same difference, but only its X - Y is
        // used, which is the same value.
        Cell left = tiles.First(c => c.X - c.Y == lowestCellXYDiff);
        Cell right = tiles.First(c => c.X - c.Y == highestCellXYDiff);

        // Scaled by half the tile width as in Map2RealCoords: differences -3 and 5 give (-240,
        // 400).
        return new Vector2(left.X - left.Y, right.X - right.Y) * TileUtils.TileWidth / 2;
    }

    public Vector2 GetMapVerticalBorders()
    {
        var tiles = CellCollection.MainTiles;

        // Vertical position is proportional to X + Y, so the min and max sums give the bottom and
        // top rows.
        int lowestCellXYSum = tiles.Where(c => c.CellColor != Cell.Color.None).Min(t => t.X + t.Y);
        int highestCellXYDiff = tiles.Where(c => c.CellColor != Cell.Color.None).Max(t => t.X + t.Y);

        Cell lower = tiles.First(c => c.X + c.Y == lowestCellXYSum);
        Cell higher = tiles.First(c => c.X + c.Y == highestCellXYDiff);

        // One is added to each sum before scaling by half the tile height: sums 0 and 10 give (40,
        // 440).
        return new Vector2(lower.X + lower.Y + 1, higher.X + higher.Y + 1) * TileUtils.TileHeight / 2;
    }

    private Vector2 GetRandomFreeCoord(Vector2 xrange, Vector2 yrange)
    {
        Vector2 coord = FAILCOORD;

        var freeCoords = new List<Vector2>();
        // Both range ends are inclusive.
        for (int x = (int) xrange.x; x <= xrange.y; x++)
        {
            for (int y = (int) yrange.x; y <= yrange.y; y++)
            {
                var newCoord = new Vector2(x, y);
                // Cells absent from the collection and black cells are not free.
                if (!IsFreeTile(newCoord)) continue;
                freeCoords.Add(newCoord);
            }
        }

        if (freeCoords.Count == 0)
            return coord;

        // Random.Range with int arguments excludes the maximum, so the index is always valid.
        int index = UnityEngine.Random.Range(0, freeCoords.Count);
        coord = freeCoords[index];
        return coord;
    }

    private bool IsFreeTile(Vector2 coord)
    {
        Cell tile = CellCollection.GetCell(coord);
        if (tile == null)
            return false;
        if (tile.CellColor == Cell.Color.Black)
            return false;
        return true;
    }

    private void LoadAllMissions()
    {
        // The guard makes repeated Init calls reuse the data already loaded.
        if (missionCoords.Count > 0)
            return;
        for (int i = 1; i <= 8; ++i)
        {
            var setMissionCoords = new SortedList<int, Vector2>();
            // If a set's file is missing, an error is logged and the loop stops, so no later sets
            // are added.
            var asset = Resources.Load("Sets/" + i + "/missions") as TextAsset;
            if (asset == null)
            {
                Debug.LogError("Cannot load missions file");
                return;
            }

            string text = asset.text;
            if (!string.IsNullOrEmpty(text))
            {
                // mission_id x y
                string[] parts = text.Split(' '); // id -> x -> y
                // 1 4 7 2 5 11
                for (int j = 0; j < parts.Length; j += 3)
                {
                    // Each pass reads one id, x, y triple; a repeated mission id makes
                    // SortedList.Add throw.
                    int missionId = Convert.ToInt32(parts[j]);
                    int x = Convert.ToInt32(parts[j + 1]);
                    int y = Convert.ToInt32(parts[j + 2]);
                    var pos = new Vector2(x, y);
                    setMissionCoords.Add(missionId, pos);
                }
            }
            else
            {
                Debug.LogErrorFormat("No missions for set {0}", i);
            }

            // A set whose file is empty still gets an empty mission list.
            missionCoords.Add(i, setMissionCoords);
        }
    }

    private void LoadPermanentlyBlockedGroups()
    {
        if (blockedGroups.Count > 0)
            return;
        for (int i = 1; i <= 8; ++i)
        {
            var setBlockedGroups = new List<PermanentlyBlockedCellGroup>();
            var asset = Resources.Load("Sets/" + i + "/blocked_groups") as TextAsset;
            if (asset == null)
            {
                Debug.LogError("Cannot load info about permnently blocked groups");
                return;
            }

            var text = asset.text;
            if (!string.IsNullOrEmpty(text))
            {
                using (var sr = new System.IO.StringReader(text))
                {
                    // Records are pairs of lines, each a list of x y values, and the two lists
                    // form one PermanentlyBlockedCellGroup; an empty or missing first line ends
                    // reading.
                    while (true)
                    {
                        string line1 = sr.ReadLine();
                        if (string.IsNullOrEmpty(line1))
                            break;

                        string line2 = sr.ReadLine();
                        // A pair whose second line is empty is dropped, and reading resumes with
                        // the next line as a new first line.
                        if (string.IsNullOrEmpty(line2))
                            continue;

                        // x y x y x y
                        var list1 = new List<Vector2>();
                        var list2 = new List<Vector2>();
                        string[] parts1 = line1.Split(new[]
                        {
                            " "
                        }, StringSplitOptions.RemoveEmptyEntries);
                        string[] parts2 = line2.Split(new[]
                        {
                            " "
                        }, StringSplitOptions.RemoveEmptyEntries);
                        // Tokens are taken two at a time as x and y, so "3 4 5 4" gives (3,4) and
                        // (5,4).
                        for (int j = 0; j < parts1.Count(); j += 2)
                        {
                            list1.Add(new Vector2(Convert.ToInt32(parts1[j]), Convert.ToInt32(parts1[j + 1])));
                        }

                        for (int j = 0; j < parts2.Count(); j += 2)
                        {
                            list2.Add(new Vector2(Convert.ToInt32(parts2[j]), Convert.ToInt32(parts2[j + 1])));
                        }

                        setBlockedGroups.Add(new PermanentlyBlockedCellGroup(list1, list2));
                    }
                }
            }

            blockedGroups.Add(i, setBlockedGroups);
        }
    }

    public IEnumerable<int> FindClickableMissionIds()
    {
        var res = new HashSet<int>();
        var sw = System.Diagnostics.Stopwatch.StartNew();
        // Only available sets are searched, and the HashSet keeps a mission id found in several
        // sets just once.
        foreach (int setId in SetManager.Instance.AvailableSets)
        {
            res.UnionWith(cellCollections[setId].FindClickableMissionIds());
        }

        sw.Stop();
        var t = sw.Elapsed;
        var missionIdsStr = string.Join(", ", res.Select(i => i.ToString()).ToArray());
        // The duration is logged as seconds and padded milliseconds, so 1.5 s appears as "1.500".
        Debug.Log(string.Format("FindClickableMissionIds duration {0}.{1}. Missions: {2}",
            (int) t.TotalSeconds,
            t.Milliseconds.ToString("D3"),
            missionIdsStr));

        return res;
    }

    /// <summary>
    /// One reward entry; Parse requires the set, position and reward keys and throws for any that
    /// is missing or malformed.
    /// </summary>
    public class TileRewardData
    {
        private const string SETKEY = "set";
        private const string POSITIONKEY = "position";
        private const string REWARDKEY = "reward";

        public TileRewardData()
        {
        }

        public int Set { get; private set; }
        public int X { get; private set; }
        public int Y { get; private set; }
        public string UnparsedQuestReward { get; private set; }

        public static TileRewardData Parse(int id, Dictionary<string, object> values)
        {
            object unparsedSet = null;
            object unparsedPos = null;
            object unparsedReward = null;
            if (!values.TryGetValue(SETKEY, out unparsedSet))
                throw new Exception("TileRewardData: '" + SETKEY + "' not found for id " + id);
            if (!values.TryGetValue(POSITIONKEY, out unparsedPos))
                throw new Exception("TileRewardData: '" + POSITIONKEY + "' not found for id " + id);
            if (!values.TryGetValue(REWARDKEY, out unparsedReward))
                throw new Exception("TileRewardData: '" + REWARDKEY + "' not found for id " + id);

            int set;
            if (!int.TryParse(unparsedSet.ToString(), out set))
                throw new Exception("TileRewardData: incorrect format for '" + SETKEY + "': " +
                                    unparsedSet.ToString());

            int X;
            int Y;
            // Position must be two integers split by a semicolon and a space: "3; -2" gives X 3
            // and Y -2, while other separators leave one part and throw.
            var coords = unparsedPos.ToString().Split(new[] {"; "}, StringSplitOptions.RemoveEmptyEntries);
            if (coords.Length != 2 || !int.TryParse(coords[0], out X) || !int.TryParse(coords[1], out Y))
                throw new Exception("TileRewardData: incorrect format for '" + POSITIONKEY + "': " +
                                    unparsedPos.ToString());

            // The reward value is kept as its raw string.
            return new TileRewardData {Set = set, X = X, Y = Y, UnparsedQuestReward = unparsedReward.ToString()};
        }
    }

    public override void ClearLoadedItems()
    {
        tileRewards.Clear();
    }

    public List<TileRewardData> GetRewardsForSet(int setId)
    {
        // Throws for a set LoadItems has not created, such as before loading or outside 1..8.
        if (!tileRewards.ContainsKey(setId))
            throw new Exception("Failed to GetRewardsForSet " + setId);

        return tileRewards[setId];
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        int i = 0;
        // All eight lists are created up front, so a second LoadItems without ClearLoadedItems
        // throws on the duplicate key.
        for (int set = 1; set <= 8; ++set)
            tileRewards.Add(set, new List<TileRewardData>());
        while (true)
        {
            // Entries are read as tileReward_0, tileReward_1 and so on, and the first missing
            // index ends the scan, so the numbering must have no gaps.
            Dictionary<string, object> obj = GetValues(dict, "tileReward_" + i);
            if (obj == null)
                break;
            var data = TileRewardData.Parse(i, obj);
            // A set number outside 1..8 throws here because no list exists for it.
            tileRewards[data.Set].Add(data);
            i++;
        }

        return true;
    }
}
