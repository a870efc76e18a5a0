/*
 * Provides random sources for the simulation. RandomServer and DistroRandomSource each build a new
 * generator on Reset, seeded when a seed is given and unseeded otherwise. Until Reset is called,
 * DefaultChannel and StandardSource are null.
 */
using System;
using System.Collections.Concurrent;
using MathNet.Numerics.Random;

namespace SynoLio
{
    public class RandomServer
    {
        private int? m_seed;

        private RandomServer() { }

        public void Reset(int? seed)
        {
            m_seed = seed;
            // Reset with the same non-null seed restarts the same sequence, because a new
            // generator is built each time.
            this.DefaultChannel = m_seed == null ? new CaseInsensitiveRandomWrapper() : new CaseInsensitiveRandomWrapper(m_seed.Value);
        }
        public CaseInsensitiveRandomWrapper DefaultChannel { get; private set; }
        /// <summary>
        /// Static, and uses no random state or seed.
        /// </summary>
        public static double gammln(double xx)
        {
            double x, tmp, ser;
            double[] cof = {
            76.18009173d, -86.50532033d, 24.01409822d, -1.231739516d,
            0.00120858003d, -0.00000536382d
        };
            int j;
            x = xx - 1.0d;
            tmp = x + 5.5d;
            tmp -= (x + 0.5d) * Math.Log(tmp);
            ser = 1.0d;
            for (j = 0; j <= 5; j++)
            {
               x = x + 1.0d;
               ser = ser + cof[j] / x;
            }
            return (-tmp + Math.Log(2.50662827465 * ser));
        }
    }


    public class CaseInsensitiveRandomWrapper
    {
        private readonly Random _random;

        public CaseInsensitiveRandomWrapper()
        {
            _random = new Random();
        }

        public CaseInsensitiveRandomWrapper(int seed)
        {
            _random = new Random(seed);
        }

        public double NextDouble()
        {
            return _random.NextDouble();
        }

        public int NextInt(int min, int max)
        {
            // The upper bound is exclusive, as in System.Random.Next: NextInt(1, 6) yields 1 to 5.
            return _random.Next(min, max);
        }

    }

    public class DistroRandomSource
    {
        // this class is composed of various random number sources
        // used in various distributions.
        private int? m_seed;
        public System.Random StandardSource;
        
        public void Reset(int? seed)
        {
            m_seed = seed;
            // The second argument, true, makes the MathNet SystemRandomSource thread-safe.
            this.StandardSource = m_seed == null ? new SystemRandomSource(true) : new SystemRandomSource(m_seed.Value, true);
        }
    }
}
