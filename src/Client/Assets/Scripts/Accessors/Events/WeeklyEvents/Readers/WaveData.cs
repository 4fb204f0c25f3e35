/*
 * Holds one wave entry of an event config, a wave string and an iteration count, built from a
 * config dictionary.
 */
using System.Collections.Generic;

namespace PRILEVIO.WeeklyEvent.ConfigReaders
{
    public class WaveData
    {
        public int IterationsCount { get; private set; }
        public string Wave { get; private set; }

        /// <summary>
        /// Returns null when either key is absent so callers can reject the entry. A non-numeric
        /// count throws from Convert.ToInt32.
        /// </summary>
        public static WaveData Create(Dictionary<string, object> dict)
        {
            object iterationsCount, wave;
            if (!dict.TryGetValue("IterationsCount", out iterationsCount))
                return null;
            if (!dict.TryGetValue("Wave", out wave))
                return null;

            return new WaveData()
            {
                Wave = wave.ToString(),
                IterationsCount = System.Convert.ToInt32(iterationsCount)
            };
        }
    }
}
