// Stand-in for UnityEngine.Random (Unity's core module): Unity's xorshift128 generator; InitState(seed) makes it repeat.
// It starts from seed 0 (Unity seeds from the clock), so a headless run repeats unless the host or a test seeds it.
namespace UnityEngine
{
    public static class Random
    {
        private static uint s0, s1, s2, s3;

        static Random()
        {
            InitState(0);
        }

        public static void InitState(int seed)
        {
            s0 = (uint)seed;
            s1 = s0 * 1812433253u + 1u;
            s2 = s1 * 1812433253u + 1u;
            s3 = s2 * 1812433253u + 1u;
        }

        private static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1;
            s1 = s2;
            s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        // Between 0 and 1, both included.
        public static float value => (Next() & 0x7FFFFFu) / 8388607f;

        // Between min and max, both included.
        public static float Range(float min, float max) => min + (max - min) * value;

        // From min included to max excluded (min when they are equal; counts down when max < min).
        public static int Range(int min, int max)
        {
            if (min == max)
            {
                return min;
            }
            long span = (long)max - min;
            long step = (long)(Next() % (ulong)System.Math.Abs(span));
            return (int)(span > 0 ? min + step : min - step);
        }
    }
}
