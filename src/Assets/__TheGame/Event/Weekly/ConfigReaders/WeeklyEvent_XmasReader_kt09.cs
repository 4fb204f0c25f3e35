/*
 * Reads the weekly xmas event settings from a key/value config dictionary: start and final wave
 * names, box limits, a numbered list of waves and a numbered list of personal rewards. LoadItems
 * fills these in order and returns false at the first missing or invalid value, leaving earlier
 * properties set. ClearLoadedItems returns each property to the -1 or null state that marks it
 * unloaded.
 */
using System.Collections.Generic;

namespace PRILEVIO.WeeklyEvent.ConfigReaders
{
    public class XmasReader : CommonReader
    {
        public XmasReader() : base("weeklyEvent_xmas_") { }
        #region Properties
        public string StartWave { get; private set; }
        public string FinalWave { get; private set; }
        public int MaxBoxesPerBattle { get; private set; }
        public int BoxDropChance { get; private set; }

        public List<WaveData> Waves { get; private set; }
        public List<RangedPersonalReward> PersonalRewards { get; private set; }
        
        #endregion

        public override bool LoadItems(Dictionary<string, object> dict)
        {
            StartWave = GetPrefixedValue(dict, "startWave").ToString();
            if (string.IsNullOrEmpty(StartWave)) return false;
            FinalWave = GetPrefixedValue(dict, "finalWave").ToString();
            if (string.IsNullOrEmpty(FinalWave)) return false;
            // -1 serves as both the default for an absent key and the failure mark, so a
            // configured -1 is refused.
            MaxBoxesPerBattle = GetPrefixedIntValue(dict, "maxBoxesPerBattle", -1);
            if (MaxBoxesPerBattle == -1) return false;
            BoxDropChance = GetPrefixedIntValue(dict, "boxDropChance", -1);
            if (BoxDropChance == -1) return false;

            Waves = new List<WaveData>();
            int count = 0;
            Dictionary<string, object> tmpDict;

            while(true)
            {
                // Contiguous scan of wave_0, wave_1 and so on until the first gap; any
                // WaveData.Create returning null aborts the load.
                tmpDict = GetPrefixedValue(dict, "wave_" + count, default(object), false) as Dictionary<string, object>;
                if (tmpDict == default(Dictionary<string, object>)) break;
                WaveData wave = WaveData.Create(tmpDict);
                if (wave == null) return false;
                Waves.Add(wave);
                ++count;
            }
            if (count <= 0) return false;            

            PersonalRewards = new List<RangedPersonalReward>();
            // The counter is reused, so it is reset before reading rewards from personalReward_0
            // upward; as with waves, at least one must exist and any unparsable entry fails the
            // load.
            count = 0;
            while(true)
            {
                tmpDict = GetPrefixedValue(dict, "personalReward_" + count, default(object), false) as Dictionary<string, object>;
                if (tmpDict == default(Dictionary<string, object>)) break;
                RangedPersonalReward reward = RangedPersonalReward.Create(tmpDict);
                if (reward == null) return false;
                PersonalRewards.Add(reward);
                ++count;
            }            
            if (count <= 0) return false;

            return true;
        }

        public override void ClearLoadedItems()
        {
            StartWave = null;
            FinalWave = null;
            MaxBoxesPerBattle = -1;
            BoxDropChance = -1;

            Waves = null;
            PersonalRewards = null;
        }
    }
}
