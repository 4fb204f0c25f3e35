/*
 * Parses sand wave series from string values stored under keys numbered from 0 upward. Each value
 * is a semicolon-separated list of rows, and each row holds a duration, a range and an optional
 * delay separated by spaces. GetWaves then returns one parsed series by its index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public class SandWaveStorage
{
    public class SandWave
    {
        public float Duration
        {
            get;
            set;
        }

        public float Range
        {
            get;
            set;
        }

        public float Delay
        {
            get;
            set;
        }

        public SandWave(float duration, float range, float delay)
        {
            Duration = duration;
            Range = range;
            Delay = delay;
        }
    }

    private const string KeyMask = "battleparam_sandWaves_{0}";

    private readonly List<List<SandWave>> waveVariants = new List<List<SandWave>>();

    public SandWaveStorage(Dictionary<string, object> dict)
    {
        waveVariants.Clear();
        // Reading stops at the first missing index, so keys 0, 1 and 3 give two series and key 3
        // is ignored.
        for (int seriesIndex = 0; dict.ContainsKey(string.Format(KeyMask, seriesIndex)); seriesIndex++)
        {
            string data = dict[string.Format(KeyMask, seriesIndex)].ToString();
            List<SandWave> waves = new List<SandWave>();
            char[] targetSeparator = new char[1]
            {
                ';'
            };
            // Empty entries are dropped, so a trailing ';' adds no row: "2 5;1.5 3 0.5;" gives
            // waves (2, 5, delay 0) and (1.5, 3, 0.5).
            string[] split = data.Split(targetSeparator, StringSplitOptions.RemoveEmptyEntries);
            foreach (string row in split)
            {
                char[] separator = new char[1]
                {
                    ' '
                };
                string[] item = row.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                // A row with fewer than two tokens rejects the whole dictionary, and tokens after
                // the third are ignored.
                if (item.Length < 2)
                {
                    throw new ArgumentException("Invalid battleparam_sandWaves data. Invalid count of param at wave");
                }
                try
                {
                    float delay = 0f;
                    if (item.Length >= 3)
                    {
                        // The invariant culture makes '.' the decimal mark whatever the device
                        // locale is.
                        delay = float.Parse(item[2], CultureInfo.InvariantCulture);
                    }
                    waves.Add(new SandWave(float.Parse(item[0], CultureInfo.InvariantCulture), float.Parse(item[1], CultureInfo.InvariantCulture), delay));
                }
                catch (Exception ex)
                {
                    Exception e = ex;
                    // Any parse failure is rethrown as an ArgumentException that keeps the
                    // original exception as its inner exception.
                    throw new ArgumentException("Invalid battleparam_sandWaves data. Invalid param at wave params", e);
                }
            }
            waveVariants.Add(waves);
        }
    }

    public List<SandWave> GetWaves(int index)
    {
        // An index at or past the count gives a new empty list, while an index in range returns
        // the stored list itself.
        if (waveVariants.Count <= index)
        {
            return new List<SandWave>();
        }
        return waveVariants[index];
    }
}
