/*
 * Keeps two things: the bus part data read from config, keyed by part id, and the list of parts
 * the player owns, each one free or mounted at a position on a car. LoadItems fills the part
 * table. CleanupBeforeOnLoad and then OnLoad rebuild the owned list from the server save, and
 * OnSave writes it back in the same shape. Changes to the owned list raise PartsChanged; between
 * SuspendEventPartsChanged and ResumeEventPartsChanged a batch of changes raises it only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine;

// The bus parts: what each part gives and costs (config rows "carPart_<id>"), the parts the player owns and where
// they are mounted.
public class CarPartsManager : CommonReader, ISaveable
{
    private const string OwnedPartsSaveKey = "CarPartsManager.OwnedParts";
    /// <summary>
    /// LoadItems reports success only when this part's info is present, and a fresh save starts
    /// with this part mounted.
    /// </summary>
    private const CarPartId StartWheels = CarPartId.BusWheels1;

    public class CarPartInfo
    {
        public CarPartInfo(CarPartId id, ItemType type, int durability, int shield, int sellPrice, int buyPrice, int weight)
        {
            Id = id;
            Type = type;
            Durability = durability;
            Shield = shield;
            SellPrice = sellPrice;
            BuyPrice = buyPrice;
            Weight = weight;
        }

        public CarPartId Id { get; private set; }

        /// <summary>
        /// Worked out from the id's name on each read, not stored.
        /// </summary>
        public CarPartCategory Category
        {
            get { return GetCategory(Id); }
        }

        public ItemType Type { get; private set; }

        public int Durability { get; private set; }

        public int Shield { get; private set; }

        public int SellPrice { get; private set; }

        public int BuyPrice { get; private set; }

        public int Weight { get; private set; }
    }

    private static readonly CarPartsManager instance = new CarPartsManager();

    /// <summary>
    /// Holds only the ids whose config row was found, so GetCarPartInfo gives null for the rest.
    /// </summary>
    private readonly Dictionary<CarPartId, CarPartInfo> infos = new Dictionary<CarPartId, CarPartInfo>();
    private List<OwnedPart> ownedParts = new List<OwnedPart>();
    private bool eventPartsChangedIsSuspended;
    /// <summary>
    /// Set when a change happens while events are suspended, so that Resume raises the event once.
    /// </summary>
    private bool eventPartsChangedWillRaiseOnResume;

    private CarPartsManager()
        : base("carPart_")
    {
    }

    public static CarPartsManager Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Both events start with an empty handler, so they can be raised with no subscriber.
    /// </summary>
    public event Action PartsChanged = () => { };

    // (parts added, parts removed): raised when owned parts are added or deleted.
    public event Action<bool, bool> PartsAddedOrRemoved = (added, removed) => { };

    public static CarPartCategory GetCategory(CarPartId id)
    {
        CarPartCategory category;
        // Strips trailing digits from the enum name, so BusWheels1 becomes BusWheels. An undefined
        // numeric id prints as digits only, which leaves an empty string and gives None.
        return Enum.TryParse(Regex.Replace(id.ToString(), "[0-9]+$", string.Empty), out category) ? category : CarPartCategory.None;
    }

    public static bool ParsePart(string s, out CarPartId id, bool logWarning)
    {
        // TryParse ignores case and also accepts plain numbers, so IsDefined rejects values
        // outside the enum. None and Wrong are refused too.
        if (Enum.TryParse(s, true, out id) && Enum.IsDefined(typeof(CarPartId), id) && id != CarPartId.None && id != CarPartId.Wrong)
        {
            return true;
        }

        if (logWarning)
        {
            Debug.LogWarning("Unknown car part: " + s);
        }
        id = CarPartId.None;
        return false;
    }

    /// <summary>
    /// Gives None for any name ParsePart refuses, and logs nothing.
    /// </summary>
    public static CarPartId ParsePartFromJson(string s)
    {
        CarPartId id;
        ParsePart(s, out id, false);
        return id;
    }

    #region CommonReader
    public override void ClearLoadedItems()
    {
        infos.Clear();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        // Every CarPartId is tried, and ids with no config row are skipped. A row with a bad type
        // name or number makes Enum.Parse or Convert throw.
        foreach (CarPartId id in Enum.GetValues(typeof(CarPartId)))
        {
            var values = GetValues(dict, ItemPrefix + id, false);
            if (values == null)
            {
                continue;
            }

            infos[id] = new CarPartInfo(
                id,
                (ItemType)Enum.Parse(typeof(ItemType), values["type"].ToString()),
                Convert.ToInt32(values["durability"]),
                Convert.ToInt32(values["shield"]),
                Convert.ToInt32(values["sellPrice"]),
                Convert.ToInt32(values["buyPrice"]),
                Convert.ToInt32(values["weight"]));
        }

        return infos.ContainsKey(StartWheels);
    }
    #endregion

    public CarPartInfo GetCarPartInfo(CarPartId id, bool logWarning = false)
    {
        CarPartInfo info;
        if (!infos.TryGetValue(id, out info) && logWarning)
        {
            Debug.LogWarning("Car part info not found: " + id);
        }
        return info;
    }

    public CarPartId GetRandomDetail(IEnumerable<CarPartInfo> exclude)
    {
        return GetRandomDetail(exclude, null, DropManager.RandomSeed.Common);
    }

    public CarPartId GetRandomDetail(IEnumerable<CarPartInfo> exclude, HashSet<ItemType> availableTypes, DropManager.RandomSeed seed)
    {
        var excluded = new HashSet<CarPartId>(exclude == null ? Enumerable.Empty<CarPartId>() : exclude.Select(p => p.Id));
        var suitable = infos.Values.Where(p => availableTypes == null || availableTypes.Contains(p.Type)).ToList();
        // Excluded ids are left out, but if that removes every suitable part, the whole suitable
        // list is used again. With only A and B suitable and both excluded, either can still be
        // picked.
        var candidates = suitable.Where(p => !excluded.Contains(p.Id)).ToList();
        if (candidates.Count == 0)
        {
            candidates = suitable;
        }

        // Passes DropManager the candidate count, the id and weight of each index, and the seed.
        return DropManager.Instance.GenerateBySeed(candidates.Count, i => candidates[i].Id, i => candidates[i].Weight, seed);
    }

    public IEnumerable<OwnedPart> GetOwnedParts(Func<OwnedPart, bool> predicate)
    {
        // Returns a copy, so callers may add, remove or remount parts while walking it.
        return ownedParts.Where(predicate).ToList();
    }

    public IEnumerable<OwnedPart> GetFreeParts()
    {
        return GetOwnedParts(p => p.UsedInCar == CarId.None);
    }

    public OwnedPart GetFreeOwnedPart(CarPartId id)
    {
        return ownedParts.FirstOrDefault(p => p.Id == id && p.UsedInCar == CarId.None);
    }

    public IEnumerable<OwnedPart> GetEquippedParts(CarId car)
    {
        return GetOwnedParts(p => p.UsedInCar == car);
    }

    public OwnedPart GetPartInPosition(CarId car, int positionID)
    {
        return ownedParts.FirstOrDefault(p => p.UsedInCar == car && p.PositionID == positionID);
    }

    public void AddOwnedPart(CarPartId id)
    {
        AddOwnedParts(new[] { id });
    }

    public void AddOwnedParts(IEnumerable<CarPartId> ids)
    {
        var count = ownedParts.Count;
        ownedParts.AddRange(ids.Select(id => new OwnedPart(id, isNew: true)));
        // The events fire only if something was added, so an empty sequence raises nothing.
        if (ownedParts.Count != count)
        {
            PartsAddedOrRemoved(true, false);
            RaisePartsChanged();
        }
    }

    /// <summary>
    /// Removes free copies of id one at a time and throws when none is left. The events are raised
    /// even when count is 0.
    /// </summary>
    public void DeleteUnequippedOwnedPart(CarPartId id, int count)
    {
        for (int i = 0; i < count; i++)
        {
            var part = GetFreeOwnedPart(id);
            if (part == null)
            {
                throw new Exception("No free car part to delete: " + id);
            }
            ownedParts.Remove(part);
        }
        PartsAddedOrRemoved(false, count > 0);
        RaisePartsChanged();
    }

    /// <summary>
    /// Does not check whether the position is already taken; PartsChanged follows the move.
    /// </summary>
    public void EquipPart(CarId car, OwnedPart part, int positionID)
    {
        part.SetCar(car, positionID);
        RaisePartsChanged();
    }

    public void EquipPartsWithoutPosition(CarId car, IEnumerable<CarPartPosition> positions)
    {
        // With the Default positions, two windows on the car without a place go to 3 and 4 when
        // place 2 is taken, because each lookup sees the window mounted just before it. A part
        // whose category has no free place is unmounted.
        foreach (var part in GetOwnedParts(p => p.UsedInCar == car && p.PositionID == OwnedPart.NoPosition))
        {
            var position = positions.FirstOrDefault(pos => pos.Category == part.Category && GetPartInPosition(car, pos.Id) == null);
            if (position != null)
            {
                EquipPart(car, part, position.Id);
            }
            else
            {
                part.SetNoCar();
            }
        }
    }

    /// <summary>
    /// A single flag, not a counter, so one Resume ends any number of Suspend calls.
    /// </summary>
    public void SuspendEventPartsChanged()
    {
        eventPartsChangedIsSuspended = true;
    }

    public void ResumeEventPartsChanged()
    {
        if (!eventPartsChangedIsSuspended)
        {
            return;
        }

        eventPartsChangedIsSuspended = false;
        if (eventPartsChangedWillRaiseOnResume)
        {
            eventPartsChangedWillRaiseOnResume = false;
            PartsChanged();
        }
    }

    /// <summary>
    /// Only PartsChanged is held back while suspended; PartsAddedOrRemoved fires at once.
    /// </summary>
    public void RaisePartsChanged()
    {
        if (eventPartsChangedIsSuspended)
        {
            eventPartsChangedWillRaiseOnResume = true;
            return;
        }
        PartsChanged();
    }

    #region ISaveable
    public void CleanupBeforeOnLoad()
    {
        // The start state is the start wheels mounted on Bus1 at the Default storage's wheels
        // place, id 13.
        var wheelsPosition = CarPartPositionsStorage.Default.Positions.First(p => p.Category == CarPartCategory.BusWheels);
        ownedParts = new List<OwnedPart> { new OwnedPart(StartWheels, CarId.Bus1, wheelsPosition.Id) };
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        JArray saved;
        // If the server has no saved list, the start state from CleanupBeforeOnLoad stays.
        if (!loaderServer.LoadItem(OwnedPartsSaveKey, out saved, null))
        {
            return;
        }

        // Parses back the enum names that OnSave writes, and an unknown name throws.
        ownedParts = saved.Select(p => new OwnedPart(
            (CarPartId)Enum.Parse(typeof(CarPartId), p.Value<string>("id")),
            (CarId)Enum.Parse(typeof(CarId), p.Value<string>("car")),
            p.Value<int>("position"),
            p.Value<bool>("isNew"))).ToList();
    }

    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        var saved = new JArray(ownedParts.Select(p => new JObject
        {
            { "id", p.Id.ToString() },
            { "car", p.UsedInCar.ToString() },
            { "position", p.PositionID },
            { "isNew", p.IsNew },
        }));
        // Only the server saver gets the list; the local saver is not used.
        saverServer.SaveItem(OwnedPartsSaveKey, saved);
    }
    #endregion
}
