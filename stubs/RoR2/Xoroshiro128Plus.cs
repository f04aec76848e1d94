// Stand-in for RoR2 (absent here): Xoroshiro128Plus, the game's seeded random number generator (a real xoroshiro128+).
using System.Collections.Generic;

namespace RoR2
{
    public partial class Xoroshiro128Plus
    {
        private ulong state0, state1;

        public Xoroshiro128Plus(ulong seed) => ResetSeed(seed);
        public Xoroshiro128Plus(Xoroshiro128Plus other) { state0 = other.state0; state1 = other.state1; }

        public void ResetSeed(ulong seed)
        {
            ulong x = seed;
            state0 = SplitMix(ref x);
            state1 = SplitMix(ref x);
        }

        private static ulong SplitMix(ref ulong x)
        {
            ulong z = x += 0x9E3779B97F4A7C15UL;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }

        private static ulong RotateLeft(ulong value, int bits) => (value << bits) | (value >> (64 - bits));

        public ulong nextUlong
        {
            get
            {
                ulong s0 = state0, s1 = state1, result = s0 + s1;
                s1 ^= s0;
                state0 = RotateLeft(s0, 24) ^ s1 ^ (s1 << 16);
                state1 = RotateLeft(s1, 37);
                return result;
            }
        }
        public float nextNormalizedFloat => (nextUlong >> 40) * (1f / (1UL << 24));

        public float RangeFloat(float minInclusive, float maxExclusive) => minInclusive + (maxExclusive - minInclusive) * nextNormalizedFloat;
        public int RangeInt(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : minInclusive + (int)(nextUlong % (ulong)(maxExclusive - minInclusive));
        public T NextElementUniform<T>(T[] array) => array[RangeInt(0, array.Length)];
        public T NextElementUniform<T>(List<T> list) => list[RangeInt(0, list.Count)];
    }
}
