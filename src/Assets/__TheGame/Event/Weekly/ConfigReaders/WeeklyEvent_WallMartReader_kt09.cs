/*
 * Reads the weekly wall-mart event settings from a key/value config dictionary into read-only
 * properties and reports success as a bool. LoadItems fills the scalar settings first, then scans
 * the numbered wave entries. ClearLoadedItems sets every property back to the -1 or null values
 * that LoadItems treats as missing.
 */
using System.Collections.Generic;

namespace PRILEVIO.WeeklyEvent.ConfigReaders
{
    public class WallMartReader : CommonReader
    {
        public WallMartReader() : base("weeklyEvent_wallMart_") { }
        #region Properties
        public int OnHumanRunAwayCoinsDropChance { get; private set; }
        public int OnHumanRunAwayCoinsCount { get; private set; }
        public string StartWave { get; private set; }
        public string FinalWave { get; private set; }
        public int PersonalScoreForLootBox { get; private set; }

        public List<WaveData> Waves { get; private set; }
        #endregion        

        public override bool LoadItems(Dictionary<string, object> dict)
        {
            // An absent key yields the -1 default, so a configured value of -1 is rejected too;
            // returning false leaves any properties already assigned in place.
            OnHumanRunAwayCoinsDropChance = GetPrefixedIntValue(dict, "onHumanRunAwayCoinsDropChance", -1);
            if (OnHumanRunAwayCoinsDropChance == -1) return false;
            OnHumanRunAwayCoinsCount = GetPrefixedIntValue(dict, "onHumanRunAwayCoinsCount", -1);
            if (OnHumanRunAwayCoinsCount == -1) return false;
            PersonalScoreForLootBox = GetPrefixedIntValue(dict, "personalScoreForLootBox", -1);
            if (PersonalScoreForLootBox == -1) return false;
            StartWave = GetPrefixedValue(dict, "startWave").ToString();
            if (string.IsNullOrEmpty(StartWave)) return false;
            FinalWave = GetPrefixedValue(dict, "finalWave").ToString();
            if (string.IsNullOrEmpty(FinalWave)) return false;

            Waves = new List<WaveData>();
            int count = 0;
            Dictionary<string, object> tmpDict;
            while(true)
            {
                // Keys are tried as wave_0, wave_1 and so on, stopping at the first one that is
                // absent or not a dictionary, so wave_0, wave_1 and wave_3 load only two waves.
                tmpDict = GetPrefixedValue(dict, "wave_" + count, default(object), false) as Dictionary<string, object>;
                if (tmpDict == default(Dictionary<string, object>)) break;
                WaveData wave = WaveData.Create(tmpDict);
                if (wave == null) return false;
                Waves.Add(wave);
                ++count;
            }
            // At least one wave is required, and one wave that fails to parse fails the whole
            // load.
            if (count <= 0) return false;

            return true;
            
        }

        public override void ClearLoadedItems()
        {
            OnHumanRunAwayCoinsDropChance = -1;
            OnHumanRunAwayCoinsCount = -1;
            StartWave = null;
            FinalWave = null;
            PersonalScoreForLootBox = -1;
            Waves = null;
        }
    }
}
