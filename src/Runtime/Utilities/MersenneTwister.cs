using System;

namespace PCG
{
    /// <summary>
    /// The MT19937 Mersenne Twister: a seeded generator whose draws repeat for a seed, for the game's controlled randomness.
    /// </summary>
    public class MersenneTwister
    {
        const int N = 624, M = 397;
        const uint MATRIX_A = 0x9908b0dfu, UPPER_MASK = 0x80000000u, LOWER_MASK = 0x7fffffffu;

        public readonly int seed;
        readonly uint[] mt = new uint[N];
        int mti;

        public MersenneTwister() : this(Environment.TickCount & int.MaxValue) { }

        public MersenneTwister(int seed)
        {
            this.seed = seed;
            mt[0] = (uint)seed;
            for (mti = 1; mti < N; mti++)
                mt[mti] = 1812433253u * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti;
        }

        public uint NextUInt()
        {
            if (mti >= N)
            {
                for (int k = 0; k < N; k++)
                {
                    uint y = (mt[k] & UPPER_MASK) | (mt[(k + 1) % N] & LOWER_MASK);
                    mt[k] = mt[(k + M) % N] ^ (y >> 1) ^ ((y & 1u) != 0 ? MATRIX_A : 0u);
                }
                mti = 0;
            }
            uint x = mt[mti++];
            x ^= x >> 11;
            x ^= (x << 7) & 0x9d2c5680u;
            x ^= (x << 15) & 0xefc60000u;
            x ^= x >> 18;
            return x;
        }

        /// <summary> A float in [0, 1). </summary>
        public float NextFloat() => Math.Min((float)(NextUInt() * (1.0 / 4294967296.0)), 0.99999994f);

        /// <summary> An int from minValue to maxValue, both included. </summary>
        public int Next(int minValue, int maxValue)
        {
            if (maxValue <= minValue) return minValue;
            return minValue + (int)(NextUInt() % (uint)(maxValue - minValue + 1));
        }
    }
}
