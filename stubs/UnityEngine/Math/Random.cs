// Stand-in for UnityEngine.Random (Unity's global pseudo-random generator), written for this project's callers.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Random also offers state, insideUnitCircle, insideUnitSphere, onUnitSphere and
    /// rotation, which this stub does not provide.
    /// </summary>
    public static class Random
    {
        private static uint s0;
        private static uint s1;
        private static uint s2;
        private static uint s3;
        private static readonly object Sync = new object();

        static Random()
        {
            InitState(Environment.TickCount ^ Guid.NewGuid().GetHashCode());
        }

        public static void InitState(int seed)
        {
            lock (Sync)
            {
                s0 = (uint)seed;
                s1 = s0 * 1812433253u + 1u;
                s2 = s1 * 1812433253u + 1u;
                s3 = s2 * 1812433253u + 1u;
            }
        }

        private static uint NextUInt()
        {
            lock (Sync)
            {
                uint t = s0 ^ (s0 << 11);
                s0 = s1;
                s1 = s2;
                s2 = s3;
                s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
                return s3;
            }
        }

        public static float value => (NextUInt() & 0x7FFFFFu) / 8388607f;

        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive * (1f - t) + maxInclusive * t;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                uint span = (uint)((long)maxExclusive - minInclusive);
                return (int)(minInclusive + NextUInt() % span);
            }
            if (minInclusive > maxExclusive)
            {
                uint span = (uint)((long)minInclusive - maxExclusive);
                return (int)(minInclusive - NextUInt() % span);
            }
            return minInclusive;
        }
    }
}
