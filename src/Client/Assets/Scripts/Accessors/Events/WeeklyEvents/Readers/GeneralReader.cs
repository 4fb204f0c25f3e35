/*
 * Loads all weekly event configuration at once: the event instance data plus one fresh sub-reader
 * per event type, each passing its own prefix to the base class. LoadItems runs every loader even
 * after one fails and reports success only if all of them did. ClearLoadedItems drops the
 * sub-readers and disposes the event data.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRILEVIO.WeeklyEvent.ConfigReaders
{
    public class GeneralReader : CommonReader
    {
        public CornFarmReader CornFarm { get; private set; }
        public RageReader Rage { get; private set; }
        public WallMartReader WallMart { get; private set; }
        public XmasReader Xmas { get; private set; }

        public WeeklyEventData EventData { get; private set; }

        public GeneralReader() : base("weeklyEvent_") { }

        public override bool LoadItems(Dictionary<string, object> dict)
        {
            var results = new List<bool>();

            results.Add(LoadItemsInternal(dict));

            CornFarm = new CornFarmReader();
            results.Add(CornFarm.LoadItems(dict));

            Rage = new RageReader();
            results.Add(Rage.LoadItems(dict));

            WallMart = new WallMartReader();
            results.Add(WallMart.LoadItems(dict));

            Xmas = new XmasReader();
            results.Add(Xmas.LoadItems(dict));

            return results.All(r => r);
        }

        private bool LoadItemsInternal(Dictionary<string, object> dict)
        {
            // A missing or non-dictionary instance still builds a WeeklyEventData from null and
            // subscribes the manager's handler to its state changes, but the load reports failure.
            var instance = GetPrefixedValue(dict, "instance") as Dictionary<string, object>;
            EventData = new WeeklyEventData(instance);
            EventData.EventStateChanged += WeeklyEventManager.Instance.OnEventStateChanged;

            return instance != null;
        }

        public override void ClearLoadedItems()
        {
            CornFarm = null;
            Rage = null;
            WallMart = null;
            Xmas = null;
            if(EventData != null)
                EventData.Dispose();
            EventData = null;
        }
    }
}
