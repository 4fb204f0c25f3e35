/*
 * Parses the corn farm weekly event settings: a personal score threshold and a numbered series of
 * barricade levels. LoadItems reads the score first and gives up if it is missing. It then reads
 * barricadeLevel_0, barricadeLevel_1 and so on until an entry is absent or incomplete, storing
 * each under its own Level value. ClearLoadedItems resets both properties to their unloaded
 * values.
 */
using System.Collections.Generic;

namespace PRILEVIO.WeeklyEvent.ConfigReaders
{
    public class CornFarmReader : CommonReader
    {
        /// <summary>
        /// Keyed by each entry's Level value rather than its index, and kept in ascending key
        /// order.
        /// </summary>
        public SortedDictionary<int, BarricadeLevelData> BarricadeLevels { get; private set; }
        public int PersonalScoreForLootBox { get; private set; }

        public CornFarmReader() : base("weeklyEvent_cornFarm_")
        {
        }

        public override bool LoadItems(Dictionary<string, object> dict)
        {
            // -1 marks a missing value, so a configured -1 is also treated as missing and fails
            // the load.
            PersonalScoreForLootBox = GetPrefixedIntValue(dict, "personalScoreForLootBox", -1);
            if (PersonalScoreForLootBox == -1)
                return false;

            BarricadeLevels = new SortedDictionary<int, BarricadeLevelData>();
            var i = 0;
            Dictionary<string, object> levelData;
            // Stops at the first index with no dictionary: entries 0 and 1 present and 2 absent
            // yields two levels and a true result.
            while ((levelData = GetPrefixedValue(dict, "barricadeLevel_" + i, null, false) as Dictionary<string, object>) != null)
            {
                var itemSet = BarricadeLevelData.Create(levelData);
                // An incomplete entry yields the default pair, whose Value is null, so it never
                // matches a real entry. Reading ends there, but levels already read are kept.
                if (itemSet.Equals(default(KeyValuePair<int, BarricadeLevelData>)))
                    break;
                // Two entries with the same Level value make Add throw ArgumentException.
                BarricadeLevels.Add(itemSet.Key, itemSet.Value);
                ++i;
            }
            return i > 0;
        }

        public override void ClearLoadedItems()
        {
            BarricadeLevels = null;
            PersonalScoreForLootBox = -1;
        }

        public class BarricadeLevelData
        {
            public string Reward { get; private set; }
            public string Wave { get; private set; }
            
            public int BarricadeHP { get; private set; }
            public int BanditBillCooldown { get; private set; }
            public int BanditBillDamage { get; private set; }
            public int BanditBillShootingDuration { get; private set; }

            /// <summary>
            /// Returns the default pair if any of the seven keys is missing. A value that is
            /// present but not convertible to int makes Convert.ToInt32 throw.
            /// </summary>
            public static KeyValuePair<int, BarricadeLevelData> Create(Dictionary<string, object> dict)
            {
                object level, rewardId, wave, barricadeHP, banditBillCooldown, banditBillDamage, banditBillShootingDuration;
                if (!dict.TryGetValue("Level", out level))
                    return default(KeyValuePair<int, BarricadeLevelData>);
                if (!dict.TryGetValue("Reward", out rewardId))
                    return default(KeyValuePair<int, BarricadeLevelData>);
                if (!dict.TryGetValue("Wave", out wave))
                    return default(KeyValuePair<int, BarricadeLevelData>);
                if (!dict.TryGetValue("BarricadeHP", out barricadeHP))
                    return default(KeyValuePair<int, BarricadeLevelData>);
                if (!dict.TryGetValue("BanditBillCooldown", out banditBillCooldown))
                    return default(KeyValuePair<int, BarricadeLevelData>);
                if (!dict.TryGetValue("BanditBillDamage", out banditBillDamage))
                    return default(KeyValuePair<int, BarricadeLevelData>);
                if (!dict.TryGetValue("BanditBillShootingDuration", out banditBillShootingDuration))
                    return default(KeyValuePair<int, BarricadeLevelData>);

                var data = new BarricadeLevelData
                {
                    Reward = rewardId.ToString(),
                    Wave = wave.ToString(),
                    BarricadeHP = System.Convert.ToInt32(barricadeHP),
                    BanditBillCooldown = System.Convert.ToInt32(banditBillCooldown),
                    BanditBillDamage = System.Convert.ToInt32(banditBillDamage),
                    BanditBillShootingDuration = System.Convert.ToInt32(banditBillShootingDuration),
                };
                int questId = System.Convert.ToInt32(level);
                return new KeyValuePair<int, BarricadeLevelData>(questId, data);
            }
        }
    }
}
