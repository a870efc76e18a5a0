/*
 * Holds two process-wide random sources and thin static samplers that draw from one of them.
 * RandomServer.Instance exposes a System.Random behind CaseInsensitiveRandomWrapper.
 * DistroRandomSource.Instance holds a MathNet SystemRandomSource that every distribution class
 * below passes to the matching MathNet static Sample method. Neither singleton creates a generator
 * when it is built, so DefaultChannel and StandardSource stay null until Reset is called. A seed
 * gives a repeatable sequence; null builds an unseeded generator.
 */
using System;

namespace VentityGlobals
{
    public class RandomServer
    {
        public CaseInsensitiveRandomWrapper DefaultChannel { get; private set; }

        /// <summary>
        /// Records the last seed given to Reset; nothing outside Reset reads it.
        /// </summary>
        private int? m_seed = null;

        /// <summary>
        /// A private constructor means the static Instance is the only RandomServer.
        /// </summary>
        private RandomServer()
        {
           
        }

        /// <summary>
        /// This is the default generator for function random;
        /// But could be used as well for an operation that was planing using a lot of calculations
        /// </summary>
        public static RandomServer Instance = new RandomServer();

        /// <summary>
        /// Reset the random generator
        /// </summary>
        /// <param name="seed">if not set, it will use a time bases seeding</param>
        public void Reset(int? seed)
        {
            m_seed = seed;
            // Each Reset replaces the channel outright, so draws taken before it have no effect on
            // the new sequence.
            if (m_seed == null)
            {
                DefaultChannel = new CaseInsensitiveRandomWrapper();
            }
            else
            {
                DefaultChannel = new CaseInsensitiveRandomWrapper((int)m_seed);
            }
        }

        /// <summary>
        /// Uses no instance state. It shifts the input down by one, sums 1 plus cof[i]/(x+i+1) over
        /// six terms, and returns the log of 2.50662827465 times that sum minus tmp. For xx equal
        /// to 0, -1, …, -5 one divisor becomes zero, and for xx at or below -4.5 Math.Log gets a
        /// non-positive argument.
        /// </summary>
        public double gammln(double xx)
        {

            double[] cof = new double[] { 76.18009173, -86.50532033, 24.01409822,
            -1.231739516, 0.00120858003, -0.00000536382 };
            double x, tmp, ser;
            x = xx - 1;
            tmp = x + 5.5;
            tmp -= (x + 0.5) * Math.Log(tmp);
            ser = 1.0;
            for (int i = 0; i <= 5; i++)
            {
                x += 1;
                ser += cof[i] / x;
            }
            return -tmp + Math.Log(2.50662827465 * ser);
        }

    }

    /// <summary>
    /// Gives NextDouble under two spellings that both read the same underlying System.Random.
    /// </summary>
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

        public double nextdouble()
        {
            return _random.NextDouble();
        }

        /// <summary>
        /// Follows System.Random.Next and returns a non-negative value below int.MaxValue.
        /// </summary>
        public int NextInt()
        {
            return _random.Next();
        }

        /// <summary>
        /// max is exclusive, so (1, 6) yields 1 to 5. System.Random throws
        /// ArgumentOutOfRangeException when min exceeds max.
        /// </summary>
        public int NextInt(int min, int max)
        {
            return _random.Next(min, max);
        }
    }



    /// <summary>
    /// Unlike RandomServer, this has an implicit public constructor, and Instance is a plain public
    /// field that can be replaced.
    /// </summary>
    public class DistroRandomSource
    {

        private int? m_seed = null;
        public System.Random StandardSource;

        /// <summary>
        /// This is the default generator for function random;
        /// But could be used as well for an operation that was planing using a lot of calculations
        /// </summary>
        public static DistroRandomSource Instance = new DistroRandomSource();

        /// <summary>
        /// Reset the random generator
        /// </summary>
        /// <param name="seed">if not set, it will use a time bases seeding</param>
        public void Reset(int? seed)
        {
            m_seed = seed;
            if (m_seed == null)
            {
                // The true argument asks MathNet for a thread-safe source, because all samplers
                // share this one instance.
                StandardSource = new MathNet.Numerics.Random.SystemRandomSource(true);
            }
            else
            {
                StandardSource = new MathNet.Numerics.Random.SystemRandomSource((int)m_seed, true);
            }
        }
    }

    public class RandomNormal
    {

        public static double sample(double mean, double sttdev)
        {
            return MathNet.Numerics.Distributions.Normal.Sample( VentityGlobals.DistroRandomSource.Instance.StandardSource,mean, sttdev);
        }
    }

    public class RandomBernoulli
    {
        public static double sample(double p)
        {
            // A NaN probability returns NaN at once instead of being passed to MathNet.
            if(double.IsNaN(p))
            {
                return double.NaN;
            }
            // MathNet returns the Bernoulli draw as an integer, so the result here is 0.0 or 1.0.
            return Convert.ToDouble(MathNet.Numerics.Distributions.Bernoulli.Sample(VentityGlobals.DistroRandomSource.Instance.StandardSource, p));
        }
    }

    public class RandomBinomial
    {
        public static double sample(double p, int n)
        {
            return Convert.ToDouble(MathNet.Numerics.Distributions.Binomial.Sample(VentityGlobals.DistroRandomSource.Instance.StandardSource, p, n));
        }
    }

    public class RandomNegativeBinomial
    {
        /// <summary>
        /// Callers pass p first, but MathNet takes the count first, so the arguments are reordered
        /// as (n, p) in the call.
        /// </summary>
        public static double sample(double p, double n)
        {
            return Convert.ToDouble(MathNet.Numerics.Distributions.NegativeBinomial.Sample(VentityGlobals.DistroRandomSource.Instance.StandardSource, n, p));
        }
    }



    public class RandomPoisson
    {
        public static double sample(double x)
        {
            return Convert.ToDouble(MathNet.Numerics.Distributions.Poisson.Sample(VentityGlobals.DistroRandomSource.Instance.StandardSource, x));
        }
    }

    public class RandomExponential
    {
        public static double sample(double x)
        {
            return MathNet.Numerics.Distributions.Exponential.Sample(VentityGlobals.DistroRandomSource.Instance.StandardSource, x);
        }
    }

    public class RandomGamma
    {
        public static double sample(double shape, double rate)
        {
            // The second argument is passed to MathNet as a rate, not a scale.
            return MathNet.Numerics.Distributions.Gamma.Sample(VentityGlobals.DistroRandomSource.Instance.StandardSource, shape, rate);
        }
    }
    public class RandomTriangular
    {
        public static double sample(double lower, double upper, double peak)
        {
            // peak is forwarded as the distribution's mode and must lie between lower and upper.
            return MathNet.Numerics.Distributions.Triangular.Sample(VentityGlobals.DistroRandomSource.Instance.StandardSource, lower, upper, peak);
        }
    }

    public class RandomBeta
    {
        public static double sample(double a, double b)
        {
            return MathNet.Numerics.Distributions.Beta.Sample(VentityGlobals.DistroRandomSource.Instance.StandardSource, a, b);
        }
    }

    public class RandomWeibull
    {
        public static double sample(double shape, double scale)
        {
            return MathNet.Numerics.Distributions.Weibull.Sample(VentityGlobals.DistroRandomSource.Instance.StandardSource, shape,scale);
        }
    }
}
