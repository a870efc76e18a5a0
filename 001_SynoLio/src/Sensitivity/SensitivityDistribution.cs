/*
 * Describes the probability distributions a sensitivity parameter can draw from. Every
 * distribution keeps its settings in one six-slot Params array: slots 0 and 1 hold Min and Max,
 * and each subclass maps its named properties onto slots from 2 upward, reading those same slots
 * in GetValue and passing them to the random server. ParamCount says how many leading slots are
 * meaningful for display, Clone copies the array into a new instance of the same class, and
 * GetDistribution builds a new instance for a given type.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace SynoLio.Sensitivity
{
    public abstract class SensitivityDistributionBase : ISensitivityDistribution
    {
        /// <summary>
        /// Fixed at six slots; the highest slot any class in this file reads is 4, in Triangular.
        /// Browsable(false) hides the raw array from property editors.
        /// </summary>
        [Browsable(false)]
        public double[] Params { get; set; } = new double[6];

        [Browsable(false)]
        public abstract SensitivityDistributionType Type { get; }

        [Browsable(false)]
        public abstract int ParamCount { get; }

        /// <summary>
        /// Min and Max sit in slots 0 and 1 for every subclass; of the classes in this file only
        /// Vector reads them when drawing a value.
        /// </summary>
        public double Min
        {
            get => Params[0];
            set => Params[0] = value;
        }

        public double Max
        {
            get => Params[1];
            set => Params[1] = value;
        }
        /// <summary>
        /// Draws from the instance's own Params; the overload taking an array lets a caller supply
        /// other values laid out in the same slots.
        /// </summary>
        public double GetValue(VentityRandomServer sensitivityRandomServer)
        {
            return GetValue(Params, sensitivityRandomServer);
        }

        public abstract double GetValue(double[] p, VentityRandomServer sensitivityRandomServer);
        public abstract object Clone();

        /// <summary>
        /// Shows only the first ParamCount slots, e.g. a Triangular with Params {0, 0, 1, 3, 2, 0}
        /// prints Triangular (0, 0, 1, 3, 2).
        /// </summary>
        public override string ToString()
        {
            string p = string.Join(", ", Params.Take(ParamCount));
            return $"{Type} ({p})";
        }
        /// <summary>
        /// Equal when types match and all six slots match, including slots past ParamCount; a
        /// difference larger than double.Epsilon, the smallest positive double, counts as unequal,
        /// so in practice values must match exactly.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is SensitivityDistributionBase dist))
            {
                return false;
            }

            if (dist.Type != Type)
            {
                return false;
            }

            for (var i = 0; i < Params.Length; i++)
            {
                if (Math.Abs(dist.Params[i] - Params[i]) > double.Epsilon)
                {
                    return false;
                }
            }

            return true;
        }

        // Equal distributions share a type, so hashing the type alone agrees with Equals.
        public override int GetHashCode() => Type.GetHashCode();

        /// <summary>
        /// Each call returns a new instance; a type without a case here returns null.
        /// </summary>
        public static ISensitivityDistribution GetDistribution(SensitivityDistributionType type)
        {
            switch (type)
            {
                case SensitivityDistributionType.Binomial:
                    return new SensitivityDistributionBinomial();
                case SensitivityDistributionType.NegativeBinomial:
                    return new SensitivityDistributionNegativeBinomial();
                case SensitivityDistributionType.Normal:
                    return new SensitivityDistributionNormal();
                case SensitivityDistributionType.Uniform:
                    return new SensitivityDistributionUniform();
                case SensitivityDistributionType.Exponential:
                    return new SensitivityDistributionExponential();
                case SensitivityDistributionType.Poisson:
                    return new SensitivityDistributionPoisson();
                case SensitivityDistributionType.Gamma:
                    return new SensitivityDistributionGamma();
                case SensitivityDistributionType.Beta:
                    return new SensitivityDistributionBeta();
                case SensitivityDistributionType.Triangular:
                    return new SensitivityDistributionTriangular();
                case SensitivityDistributionType.Weibull:
                    return new SensitivityDistributionWeibull();
                case SensitivityDistributionType.Vector:
                    return new SensitivityDistributionVector();
                default:
                    return null;
            }
        }
    }

    public class SensitivityDistributionVector : SensitivityDistributionBase
    {
        /// <summary>
        /// Position in the sequence; it persists across calls, so draws continue where the last one
        /// stopped, and Clone does not copy it, so a clone starts again at Min.
        /// </summary>
        private int _currIndex = 0;

        public override SensitivityDistributionType Type => SensitivityDistributionType.Vector;

        public override int ParamCount => 3;

        /// <summary>
        /// Steps up from Min by Increment and wraps: with Min 0, Max 1 and Increment 0.5 the calls
        /// return 0, 0.5 and 1, then 1.5 exceeds Max so 0 is returned and the index is set to 1,
        /// making the next call 0.5. The random server is not used.
        /// </summary>
        public override double GetValue(double[] p, VentityRandomServer sensitivityRandomServer)
        {
            var min = p[0];
            var max = p[1];

            var val = min + Increment * _currIndex++;
            if (val > max)
            {
                val = min;
                _currIndex = 1;
            }

            return val;
        }

        public override object Clone()
        {
            return new SensitivityDistributionVector
            {
                Params = Params.ToArray(),
            };
        }

        public double Increment
        {
            get => Params[2];
            set => Params[2] = value;
        }
    }

    public class SensitivityDistributionWeibull : SensitivityDistributionBase
    {
        public override SensitivityDistributionType Type => SensitivityDistributionType.Weibull;

        public override int ParamCount => 4;

        /// <summary>
        /// Passes Shape from slot 2 and Scale from slot 3 to the server's Weibull draw, in that
        /// order.
        /// </summary>
        public override double GetValue(double[] p, VentityRandomServer sensitivityRandomServer)
        {
            var a = p[2];
            var b = p[3];

            return sensitivityRandomServer.Random_Weibull(a, b);
        }

        public override object Clone()
        {
            return new SensitivityDistributionWeibull
            {
                Params = Params.ToArray(),
            };
        }

        public double Shape
        {
            get => Params[2];
            set => Params[2] = value;
        }

        public double Scale
        {
            get => Params[3];
            set => Params[3] = value;
        }
    }

    public class SensitivityDistributionBeta : SensitivityDistributionBase
    {
        public override SensitivityDistributionType Type => SensitivityDistributionType.Beta;

        public override int ParamCount => 4;

        /// <summary>
        /// Passes Alpha from slot 2 and Beta from slot 3 to the server's Beta draw, in that order.
        /// </summary>
        public override double GetValue(double[] p, VentityRandomServer sensitivityRandomServer)
        {
            var a = p[2];
            var b = p[3];

            return sensitivityRandomServer.Random_Beta(a, b);
        }

        public override object Clone()
        {
            return new SensitivityDistributionBeta
            {
                Params = Params.ToArray(),
            };
        }

        public double Alpha
        {
            get => Params[2];
            set => Params[2] = value;
        }

        public double Beta
        {
            get => Params[3];
            set => Params[3] = value;
        }
    }

    public class SensitivityDistributionTriangular : SensitivityDistributionBase
    {
        public override SensitivityDistributionType Type => SensitivityDistributionType.Triangular;

        public override int ParamCount => 5;

        /// <summary>
        /// Slots 2, 3 and 4 map to Lower, Upper and Peak and are passed in that order.
        /// </summary>
        public override double GetValue(double[] p, VentityRandomServer sensitivityRandomServer)
        {
            var lower = p[2];
            var upper = p[3];
            var peak = p[4];

            return sensitivityRandomServer.Random_Triangular(lower, upper, peak);
        }

        public override object Clone()
        {
            return new SensitivityDistributionTriangular
            {
                Params = Params.ToArray(),
            };
        }

        public double Lower
        {
            get => Params[2];
            set => Params[2] = value;
        }

        public double Upper
        {
            get => Params[3];
            set => Params[3] = value;
        }

        public double Peak
        {
            get => Params[4];
            set => Params[4] = value;
        }
    }

    public class SensitivityDistributionPoisson : SensitivityDistributionBase
    {
        public override SensitivityDistributionType Type => SensitivityDistributionType.Poisson;

        public override int ParamCount => 3;

        public override double GetValue(double[] p, VentityRandomServer sensitivityRandomServer)
        {
            var lambda = p[2];

            return sensitivityRandomServer.Random_Poisson(lambda);
        }

        public override object Clone()
        {
            return new SensitivityDistributionPoisson
            {
                Params = Params.ToArray(),
            };
        }

        public double Lambda
        {
            get => Params[2];
            set => Params[2] = value;
        }
    }

    public class SensitivityDistributionNegativeBinomial : SensitivityDistributionBase
    {
        public override SensitivityDistributionType Type => SensitivityDistributionType.NegativeBinomial;

        public override int ParamCount => 4;

        /// <summary>
        /// Passes probability then trials as doubles, whereas Binomial truncates trials to an int
        /// before drawing.
        /// </summary>
        public override double GetValue(double[] p, VentityRandomServer sensitivityRandomServer)
        {
            var probability = p[2];
            var trials = p[3];

            return sensitivityRandomServer.Random_NegativeBinomial(probability, trials);
        }

        public override object Clone()
        {
            return new SensitivityDistributionNegativeBinomial
            {
                Params = Params.ToArray(),
            };
        }

        public double Probability
        {
            get => Params[2];
            set => Params[2] = value;
        }

        public double Trials
        {
            get => Params[3];
            set => Params[3] = value;
        }
    }

    public class SensitivityDistributionExponential : SensitivityDistributionBase
    {
        public override SensitivityDistributionType Type => SensitivityDistributionType.Exponential;

        public override int ParamCount => 3;

        public override double GetValue(double[] p, VentityRandomServer sensitivityRandomServer)
        {
            var rate = p[2];

            return sensitivityRandomServer.Random_Exponential(rate);
        }

        public double Rate
        {
            get => Params[2];
            set => Params[2] = value;
        }
        public override object Clone()
        {
            return new SensitivityDistributionExponential
            {
                Params = Params.ToArray(),
            };
        }
    }
    public class SensitivityDistributionGamma : SensitivityDistributionBase
    {
        public override SensitivityDistributionType Type => SensitivityDistributionType.Gamma;

        public override int ParamCount => 4;

        /// <summary>
        /// Shape and Rate come from slots 2 and 3, the same slots the Shape and Rate properties
        /// below read and write.
        /// </summary>
        public override double GetValue(double[] p, VentityRandomServer sensitivityRandomServer)
        {
            var shape = p[2];
            var rate = p[3];

            return sensitivityRandomServer.Random_Gamma(shape, rate);
        }

        public double Shape
        {
            get => Params[2];
            set => Params[2] = value;
        }

        public double Rate
        { 
            get => Params[3];
            set => Params[3] = value; 
        }
        public override object Clone()
        {
            return new SensitivityDistributionGamma
            {
                Params = Params.ToArray(),
            };
        }
    }

    public class SensitivityDistributionBinomial : SensitivityDistributionBase
    {
        public override SensitivityDistributionType Type => SensitivityDistributionType.Binomial;

        public override int ParamCount => 4;

        public override double GetValue(double[] p, VentityRandomServer sensitivityRandomServer)
        {
            var probability = p[2];
            var trials = p[3];

            // The cast truncates toward zero, so a Trials value of 10.9 draws with 10 trials.
            return sensitivityRandomServer.Random_Binomial(probability, (int)trials);
        }

        public double Probability
        {
            get => Params[2];
            set => Params[2] = value;
        }

        public double Trials
        {
            get => Params[3];
            set => Params[3] = value;
        }

        public override object Clone()
        {
            return new SensitivityDistributionBinomial
            {
                Params = Params.ToArray(),
            };
        }
    }
}
