// Stand-in for the engine's Random (UnityEngine): a seeded xorshift generator, only what the game's scripts call.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s0, s1, s2, s3;

        static Random() { InitState(1); }

        // Seeds the generator so that a run repeats exactly.
        public static void InitState(int seed)
        {
            uint s = (uint)seed;
            s0 = s = s * 1812433253u + 1u;
            s1 = s = s * 1812433253u + 1u;
            s2 = s = s * 1812433253u + 1u;
            s3 = s * 1812433253u + 1u;
            if ((s0 | s1 | s2 | s3) == 0) s0 = 1;
        }

        static uint NextUInt()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        // In [0, 1], both ends included.
        static float value => (NextUInt() & 0x7FFFFFu) / (float)0x7FFFFF;

        // min included, max excluded; min when they are equal.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive)
                return (int)(minInclusive + NextUInt() % (uint)((long)maxExclusive - minInclusive));
            return (int)(minInclusive - NextUInt() % (uint)((long)minInclusive - maxExclusive));
        }

        // Both ends included.
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * value;

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * 2f * Mathf.PI;
                float r = Mathf.Sqrt(value);
                return new Vector2(r * Mathf.Cos(angle), r * Mathf.Sin(angle));
            }
        }
    }
}
