/*
 * Parses the rage weekly event settings: two wave strings, seven integer tunables and a numbered
 * list of waves. LoadItems checks the fields in order and returns false at the first missing one,
 * so fields after it keep whatever they held before. RangedPersonalReward builds one score and
 * reward pair from a dictionary the same way WaveData builds a wave.
 */
using System.Collections.Generic;

namespace PRILEVIO.WeeklyEvent.ConfigReaders
{
    public class RageReader : CommonReader
    {
        public string HumanWaves { get; private set; }
        public string StartWave { get; private set; }

        public int StartRageValue { get; private set; }
        public int GrenadeCooldown { get; private set; }
        public int GrenadeCost { get; private set; }
        public int GrenadeDamage { get; private set; }
        public int PersonalScoreForLootBox { get; private set; }
        public int FreeAttemptsPerDay { get; private set; }
        public int FuelStartCost { get; private set; }

        public List<WaveData> Waves { get; private set; }

        public RageReader() : base("weeklyEvent_rage_")
        {
        }

        public override bool LoadItems(Dictionary<string, object> dict)
        {
            // Each string counts as missing when it is empty after ToString.
            HumanWaves = GetPrefixedValue(dict, "humanWaves").ToString();
            if (string.IsNullOrEmpty(HumanWaves))
                return false;

            StartWave = GetPrefixedValue(dict, "startWave").ToString();
            if (string.IsNullOrEmpty(StartWave))
                return false;

            // Each integer uses -1 to mean absent, so a configured -1 also fails the load.
            StartRageValue = GetPrefixedIntValue(dict, "startRageValue", -1);
            if (StartRageValue == -1)
                return false;
            GrenadeCooldown = GetPrefixedIntValue(dict, "grenadeCooldown", -1);
            if (GrenadeCooldown == -1)
                return false;
            GrenadeCost = GetPrefixedIntValue(dict, "grenadeCost", -1);
            if (GrenadeCost == -1)
                return false;
            GrenadeDamage = GetPrefixedIntValue(dict, "grenadeDamage", -1);
            if (GrenadeDamage == -1)
                return false;
            PersonalScoreForLootBox = GetPrefixedIntValue(dict, "personalScoreForLootBox", -1);
            if (PersonalScoreForLootBox == -1)
                return false;
            FreeAttemptsPerDay = GetPrefixedIntValue(dict, "freeAttemptsPerDay", -1);
            if (FreeAttemptsPerDay == -1)
                return false;
            FuelStartCost = GetPrefixedIntValue(dict, "fuelStartCost", -1);
            if (FuelStartCost == -1)
                return false;

            Waves = new List<WaveData>();
            var i = 0;
            Dictionary<string, object> waveData;
            // Reads wave_0, wave_1 and so on until an index is absent; three consecutive entries
            // give three waves.
            while ((waveData = GetPrefixedValue(dict, "wave_" + i, null, false) as Dictionary<string, object>) != null)
            {
                var wave = WaveData.Create(waveData);
                // Unlike an absent index, an entry missing IterationsCount or Wave fails the whole
                // load.
                if (wave == null)
                    return false;
                Waves.Add(wave);
                ++i;
            }
            // At least one wave is required.
            return i > 0;
        }

        public override void ClearLoadedItems()
        {
            HumanWaves = null;
            StartWave = null;
            StartRageValue = -1;
            GrenadeCooldown = -1;
            GrenadeCost = -1;
            GrenadeDamage = -1;
        }
    }

    public class RangedPersonalReward
    {
        public int Score { get; private set; }
        public string Reward { get; private set; }

        /// <summary>
        /// Returns null if Score or Reward is absent. A Score value that is not numeric makes
        /// Convert.ToInt32 throw.
        /// </summary>
        public static RangedPersonalReward Create(Dictionary<string, object> dict)
        {
            object score, reward;
            if (!dict.TryGetValue("Score", out score))
                return null;
            if (!dict.TryGetValue("Reward", out reward))
                return null;

            return new RangedPersonalReward()
            {
                Score = System.Convert.ToInt32(score),
                Reward = reward.ToString()
            };
        }
    }
}
