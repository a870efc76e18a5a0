/*
 * Holds the settings for a sensitivity run. A named config gathers four sections: the parameters
 * to vary, the sampling settings, a time window and the results output options. Each section
 * deep-copies through its own Clone. Each parameter ties three strings to a distribution, and
 * every distribution keeps its numbers in one six-slot array: slots 0 and 1 are Min and Max, and
 * later slots hold values specific to the type. GetDistribution builds a fresh distribution from a
 * type value. GetValue produces one sample from a random server, except Vector, which steps
 * through a range instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SynoLio.Naming;

namespace SynoLio.Results
{

    /// <summary>
    /// Version counts the changes reported through NotifyItemChanged. Guid is a GUID string created
    /// per instance.
    /// </summary>
    public class ModelSensitivityConfig : IModelSensitivityConfig
    {
        /// <summary>
        /// Starts every section at its defaults and makes a new GUID string, so two configs built
        /// with the same name still differ by Guid.
        /// </summary>
        public ModelSensitivityConfig(string name)
        {
            Name = name;
            Parameters = new SensitivityParameters();
            Settings = new SensitivitySettings();
            TimeCfg = new SensitivityTimeConfig();
            ResultsCfg = new SensitivityResultsConfig();
            Guid = System.Guid.NewGuid().ToString();
        }

        public string Guid { get; set; }
        /// <summary>
        /// Starts at 0 and moves when NotifyItemChanged runs, when Clone copies it, or when it is
        /// set directly.
        /// </summary>
        public int Version { get; set; }

        public string Name { get; set; }

        public ISensitivityParameters Parameters { get; set; }

        public ISensitivitySettings Settings { get; set; }

        public ISensitivityTimeConfig TimeCfg { get; set; }

        public ISensitivityResultsConfig ResultsCfg { get; set; }

        /// <summary>
        /// Raises Version by one and changes nothing else, so comparing Version before and after a
        /// step shows whether any change was reported in between.
        /// </summary>
        public void NotifyItemChanged()
        {
            Version++;
        }

        /// <summary>
        /// Deep copy: each section goes through its own Clone and Version is carried over. Guid is
        /// not in the initializer, so the copy keeps the new GUID its constructor made and can be
        /// told apart from its source.
        /// </summary>
        public object Clone()
        {
            return new ModelSensitivityConfig(Name)
            {
                Version = Version,
                Parameters = (ISensitivityParameters)Parameters.Clone(),
                Settings = (ISensitivitySettings)Settings.Clone(),
                TimeCfg = (ISensitivityTimeConfig)TimeCfg.Clone(),
                ResultsCfg = (ISensitivityResultsConfig)ResultsCfg.Clone()
            };
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// SensitivityResultsConfig uses FTS_BINARY as its default FileFormat, so every new results
        /// config refers to this same static value.
        /// </summary>
        public static FileTypeSpecifier FTS_BINARY = new FileTypeSpecifier(".vsrp", "Binary");
        public static FileTypeSpecifier FTS_TIDY = new FileTypeSpecifier(".csv", "Tidy");

    }

    /// <summary>
    /// Time window with a numeric range and a calendar range. The defaults are InitialTime 0,
    /// FinalTime 120 and TimeStep 1, with dates running from today to four months later.
    /// </summary>
    public class SensitivityTimeConfig : ISensitivityTimeConfig
    {
        public double InitialTime { get; set; }

        /// <summary>
        /// Copies all five values, so a clone keeps the source's dates rather than the current-day
        /// defaults its own initializers just computed.
        /// </summary>
        public object Clone()
        {
            return new SensitivityTimeConfig()
            {
                TimeStep = TimeStep,
                InitialTime = InitialTime,
                FinalTime = FinalTime,
                InitialCalendarTime = InitialCalendarTime,
                FinalCalendarTime = FinalCalendarTime
            };
        }

        public double TimeStep { get; set; } = 1.0;
        public double FinalTime { get; set; } = 120;

        /// <summary>
        /// Evaluated when each object is built, so configs created on different days get different
        /// default dates.
        /// </summary>
        public DateTime InitialCalendarTime { get; set; } = DateTime.Today;

        public DateTime FinalCalendarTime { get; set; } = DateTime.Today.AddMonths(4);
    }

    public class SensitivityResultsConfig : ISensitivityResultsConfig
    {
        /// <summary>
        /// Copies the path, the format and the in-memory flag as they are; no new FileTypeSpecifier
        /// is created.
        /// </summary>
        public object Clone()
        {
            return new SensitivityResultsConfig()
            {
                Path = Path,
                FileFormat = FileFormat,
                InMemory = InMemory
            };
        }

        public string Path { get; set; } = ".\\Results";

        public FileTypeSpecifier FileFormat { get; set; } = ModelSensitivityConfig.FTS_BINARY;

        public bool InMemory { get; set; } = true;

    }

    /// <summary>
    /// Defaults are 200 samples, a null seed, SameSeed off and the default value of the
    /// SensitivitySamplingType enum.
    /// </summary>
    public class SensitivitySettings : ISensitivitySettings
    {

        [DisplayName("Sample Size")]
        public int MaxSamples { get; set; } = 200;

        [DisplayName("Sensitivity Seed")]
        [Description("Seed used for sample generation")]
        public int? Seed { get; set; }

        [DisplayName("Same Run Seed")]
        [Description("Use the same seed across all iterations")]
        public bool SameSeed { get; set; }

        [DisplayName("Sampling Type")]
        public SensitivitySamplingType SamplingType { get; set; }

        public object Clone()
        {
            return new SensitivitySettings()
            {
                MaxSamples = MaxSamples,
                Seed = Seed,
                SamplingType = SamplingType,
                SameSeed = SameSeed
            };
        }

        public override string ToString()
        {
            return SamplingType.ToString();
        }

    }

    /// <summary>
    /// Ordered list of the parameters to vary. The list is created once with the object and can't
    /// be replaced, only filled or emptied.
    /// </summary>
    public class SensitivityParameters : ISensitivityParameters
    {

        // ISensitivityParameters
        public IList<ISensitivityParameter> Items { get; } = new List<ISensitivityParameter>();

        /// <summary>
        /// Clones each item in order into a new list, so editing a parameter in the copy leaves the
        /// source's parameter untouched.
        /// </summary>
        public object Clone()
        {
            var parametersOut = new SensitivityParameters();
            foreach (var par in Items)
            {
                parametersOut.Items.Add((ISensitivityParameter)par.Clone());
            }
            return parametersOut;
        }

        public override string ToString()
        {
            return "<Params>";
        }

        public override bool Equals(object obj)
        {
            // The as cast turns null and objects of other types into null, which gives false
            // before the typed overload runs.
            var other = obj as SensitivityParameters;
            return other != null && Equals(other);
        }

        /// <summary>
        /// Order matters here, so [A, B] and [B, A] are unequal, yet the order-free sum in
        /// GetHashCode gives them the same hash. That is allowed, because only equal objects must
        /// hash alike.
        /// </summary>
        protected bool Equals(SensitivityParameters other)
        {
            if (Items == null)
                return other.Items == null;

            // Comparing the counts first ensures the indexed loop below never reads past the end
            // of other.Items.
            if (Items.Count() != other.Items.Count())
                return false;

            for (int i = 0; i < Items.Count; i++)
                if (!Items.ElementAt(i).Equals(other.Items.ElementAt(i)))
                    return false;

            return true;
        }

        public override int GetHashCode()
        {
            // A sum does not depend on order, so the same items in a different order give the same
            // hash; it wraps on overflow. A null list hashes to 0.
            return Items?.ToArray().Aggregate(0, (sum, item) => unchecked(sum + item.GetHashCode())) ?? 0;
        }

    }

    /// <summary>
    /// Ties the strings Variable, EntityType and EntityID to the distribution its values are drawn
    /// from. A new instance gets its own Uniform distribution over 0 to 1.
    /// </summary>
    public class SensitivityParameter : ISensitivityParameter
    {
        // ISensitivityParameter

        public ISensitivityDistribution Distribution { get; set; } = SensitivityDistributionBase.GetDistribution(SensitivityDistributionType.Uniform);

        /// <summary>
        /// Set only by the EntityType setter, which keeps it in step with EntityType.
        /// </summary>
        public string NormalizedEntityType { get; private set; }

        private string _entityType;
        public string EntityType
        {
            get { return _entityType; }
            set
            {
                // A null or empty EntityType gives a null normalized name without calling
                // NamingService; any other value goes through
                // GetCollectionRuntimeNameFromCollectionName.
                _entityType = value;
                NormalizedEntityType = string.IsNullOrEmpty(_entityType) ? null : NamingService.GetCollectionRuntimeNameFromCollectionName(_entityType);
            }
        }

        public string Variable { get; set; }

        public string EntityID { get; set; }

        public object Clone()
        {
            // EntityType is assigned through its setter, so the copy recomputes
            // NormalizedEntityType rather than copying it. The distribution is cloned, and a null
            // distribution stays null through the ?. call.
            return new SensitivityParameter()
            {
                EntityType = EntityType,
                Variable = Variable,
                EntityID = EntityID,
                Distribution = Distribution?.Clone() as ISensitivityDistribution
            };
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SensitivityParameter);
        }

        protected bool Equals(SensitivityParameter other)
        {
            if (other == null) return false;
            // The strings are compared ordinally, with two nulls counting as equal.
            // NormalizedEntityType is left out because it follows from EntityType. Distributions
            // compare by type and by all six Params slots.
            return string.Equals(Variable, other.Variable) && string.Equals(EntityType, other.EntityType) && string.Equals(EntityID, other.EntityID) && Distribution.Equals(other.Distribution);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each non-null field is folded in as hash * 397 XOR the field's hash, in a fixed
                // order, and null fields are skipped. With only Variable set, the result is 0 *
                // 397 ^ h, which is just Variable's hash h.
                int hashCode = 0;
                if (Distribution != null) hashCode = (hashCode * 397) ^ Distribution.GetHashCode();
                if (Variable != null) hashCode = (hashCode * 397) ^ Variable.GetHashCode();
                if (EntityType != null) hashCode = (hashCode * 397) ^ EntityType.GetHashCode();
                if (EntityID != null) hashCode = (hashCode * 397) ^ EntityID.GetHashCode();
                return hashCode;
            }
        }
    }

    /// <summary>
    /// Subclasses map slots 2 and up to their named properties. ParamCount tells how many leading
    /// slots belong to the type, counting Min and Max.
    /// </summary>
    public abstract class SensitivityDistributionBase : ISensitivityDistribution
    {

        [Browsable(false)]
        public double[] Params { get; set; } = new double[6];

        [Browsable(false)]
        public abstract SensitivityDistributionType Type { get; }

        [Browsable(false)]
        public abstract int ParamCount { get; }

        /// <summary>
        /// Only the Vector, Uniform and Normal samplers read slots 0 and 1. The other types keep
        /// those slots but leave them out of the draw.
        /// </summary>
        public double Min { get { return Params[0]; } set { Params[0] = value; } }

        public double Max { get { return Params[1]; } set { Params[1] = value; } }

        /// <summary>
        /// Samples from the instance's own Params. The overload that takes p accepts any array with
        /// the same slot layout.
        /// </summary>
        public double GetValue(VentityRandomServer sensitivityRandomServer)
        {
            return GetValue(Params, sensitivityRandomServer);
        }

        public abstract double GetValue(double[] p, VentityRandomServer sensitivityRandomServer);
        public abstract object Clone();

        public override string ToString()
        {
            // Shows only the first ParamCount slots. A new Uniform with Params {0, 1, 0, 0, 0, 0}
            // prints "Uniform (0, 1)".
            var paramString = string.Join(", ", Params.Take(ParamCount));
            return $"{Type} ({paramString})";
        }

        public override bool Equals(object obj)
        {
            // Checks all six slots, including those past ParamCount. A difference above
            // double.Epsilon, the smallest positive double, counts as a mismatch, so in practice
            // the values must match exactly.
            var other = obj as SensitivityDistributionBase;
            if (other == null)
                return false;
            if (other.Type != Type)
                return false;
            for (int i = 0; i < Params.Length; i++)
                if (Math.Abs(other.Params[i] - Params[i]) > double.Epsilon)
                    return false;
            return true;
        }

        // Equal distributions share a type, so hashing the type alone agrees with Equals.
        public override int GetHashCode() => Type.GetHashCode();

        /// <summary>
        /// Each call returns a new instance, so two parameters built this way never share a
        /// distribution. A type value not listed here gives null.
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

    /// <summary>
    /// Walks through start, start + Increment and so on up to end, without using the random server.
    /// Its position is kept in _currIndex between calls.
    /// </summary>
    public class SensitivityDistributionVector : SensitivityDistributionBase
    {
        public override SensitivityDistributionType Type => SensitivityDistributionType.Vector;
        public override int ParamCount => 3;

        /// <summary>
        /// Index of the next step. Clone copies only Params, so a clone starts again at start.
        /// </summary>
        private int _currIndex = 0;

        public override double GetValue(double[] p, VentityRandomServer sensitivityRandomServer)
        {
            // Start and end come from p, but Increment always comes from this instance's Params.
            // Example with start 0, end 10 and Increment 5: the calls return 0, 5 and 10, then 15
            // is past end so 0 is returned, then 5. An Increment of 0 returns start every time.
            var start = p[0];
            var end = p[1];

            var next = start + Increment * _currIndex++;
            // Stepping past end returns start and sets the counter to 1, so the sequence wraps
            // instead of leaving the range and the next value is start plus Increment.
            if (next > end)
            {
                next = start;
                _currIndex = 1;
            }

            return next;
        }

        public override object Clone() => new SensitivityDistributionVector() { Params = Params.ToArray() };

        public double Increment { get { return Params[2]; } set { Params[2] = value; } }

    }

    public class SensitivityDistributionWeibull : SensitivityDistributionBase
    {
        public override SensitivityDistributionType Type => SensitivityDistributionType.Weibull;
        public override int ParamCount => 4;

        /// <summary>
        /// Passes slot 2 as shape and slot 3 as scale. ToString shows Min, Max, Shape and Scale.
        /// </summary>
        public override double GetValue(double[] p, VentityRandomServer sensitivityRandomServer)
        {
            var shape = p[2];
            var scale = p[3];

            return sensitivityRandomServer.Random_Weibull(shape, scale);
        }

        public override object Clone() => new SensitivityDistributionWeibull() { Params = Params.ToArray() };

        public double Shape { get { return Params[2]; } set { Params[2] = value; } }

        public double Scale { get { return Params[3]; } set { Params[3] = value; } }

    }

    public class SensitivityDistributionBeta : SensitivityDistributionBase
    {
        public override SensitivityDistributionType Type => SensitivityDistributionType.Beta;
        public override int ParamCount => 4;

        /// <summary>
        /// Passes slots 2 and 3 in order as the two shape values of the beta draw.
        /// </summary>
        public override double GetValue(double[] p, VentityRandomServer sensitivityRandomServer)
        {
            var alpha = p[2];
            var beta = p[3];

            return sensitivityRandomServer.Random_Beta(alpha, beta);
        }

        public override object Clone() => new SensitivityDistributionBeta() { Params = Params.ToArray() };

        public double Alpha { get { return Params[2]; } set { Params[2] = value; } }

        public double Beta { get { return Params[3]; } set { Params[3] = value; } }
    }

    public class SensitivityDistributionTriangular : SensitivityDistributionBase
    {
        public override SensitivityDistributionType Type => SensitivityDistributionType.Triangular;
        public override int ParamCount => 5;

        /// <summary>
        /// The five shown slots are Min, Max, Lower, Upper and Peak. Only the last three reach
        /// Random_Triangular, and in that order.
        /// </summary>
        public override double GetValue(double[] p, VentityRandomServer sensitivityRandomServer)
        {
            var lower = p[2];
            var upper = p[3];
            var peak = p[4];

            return sensitivityRandomServer.Random_Triangular(lower, upper, peak);
        }

        public override object Clone() => new SensitivityDistributionTriangular() { Params = Params.ToArray() };

        public double Lower { get { return Params[2]; } set { Params[2] = value; } }
        public double Upper { get { return Params[3]; } set { Params[3] = value; } }
        public double Peak { get { return Params[4]; } set { Params[4] = value; } }
    }

    public class SensitivityDistributionPoisson : SensitivityDistributionBase
    {
        public override SensitivityDistributionType Type => SensitivityDistributionType.Poisson;
        public override int ParamCount => 3;

        /// <summary>
        /// Uses only slot 2 as lambda, so ParamCount 3 prints Min, Max and Lambda.
        /// </summary>
        public override double GetValue(double[] p, VentityRandomServer sensitivityRandomServer)
        {
            var lambda = p[2];

            return sensitivityRandomServer.Random_Poisson(lambda);
        }

        public override object Clone() => new SensitivityDistributionPoisson() { Params = Params.ToArray() };

        public double Lambda { get { return Params[2]; } set { Params[2] = value; } }
    }

    public class SensitivityDistributionNegativeBinomial : SensitivityDistributionBase
    {
        public override SensitivityDistributionType Type => SensitivityDistributionType.NegativeBinomial;
        public override int ParamCount => 4;

        /// <summary>
        /// Passes the trial count as a double, unlike Binomial, which truncates it to an int first.
        /// </summary>
        public override double GetValue(double[] p, VentityRandomServer sensitivityRandomServer)
        {
            var prob = p[2];
            var trials = p[3];

            return sensitivityRandomServer.Random_NegativeBinomial(prob, trials);
        }

        public override object Clone() => new SensitivityDistributionNegativeBinomial() { Params = Params.ToArray() };

        public double Probability { get { return Params[2]; } set { Params[2] = value; } }
        public double Trials { get { return Params[3]; } set { Params[3] = value; } }
    }

    public class SensitivityDistributionExponential : SensitivityDistributionBase
    {
        public override SensitivityDistributionType Type => SensitivityDistributionType.Exponential;
        public override int ParamCount => 3;

        /// <summary>
        /// Slot 2 alone sets the rate, and ParamCount 3 prints Min, Max and Rate.
        /// </summary>
        public override double GetValue(double[] p, VentityRandomServer sensitivityRandomServer)
        {
            var rate = p[2];

            return sensitivityRandomServer.Random_Exponential(rate);
        }

        public double Rate { get { return Params[2]; } set { Params[2] = value; } }

        public override object Clone() => new SensitivityDistributionExponential() { Params = Params.ToArray() };
    }

    public class SensitivityDistributionGamma : SensitivityDistributionBase
    {
        public override SensitivityDistributionType Type => SensitivityDistributionType.Gamma;
        public override int ParamCount => 4;

        /// <summary>
        /// Slot 2 is the shape and slot 3 is the rate, matching the Shape and Rate properties.
        /// </summary>
        public override double GetValue(double[] p, VentityRandomServer sensitivityRandomServer)
        {
            var shape = p[2];
            var rate = p[3];

            return sensitivityRandomServer.Random_Gamma(shape, rate);
        }

        public double Shape { get { return Params[2]; } set { Params[2] = value; } }
        public double Rate { get { return Params[3]; } set { Params[3] = value; } }

        public override object Clone() => new SensitivityDistributionGamma() { Params = Params.ToArray() };
    }

    public class SensitivityDistributionBinomial : SensitivityDistributionBase
    {
        public override SensitivityDistributionType Type => SensitivityDistributionType.Binomial;
        public override int ParamCount => 4;

        public override double GetValue(double[] p, VentityRandomServer sensitivityRandomServer)
        {
            var prob = p[2];
            var trials = p[3];

            // The int cast drops the fraction toward zero, so a Trials value of 4.9 samples with 4
            // trials.
            return sensitivityRandomServer.Random_Binomial(prob, (int)trials);
        }

        public double Probability { get { return Params[2]; } set { Params[2] = value; } }
        public double Trials { get { return Params[3]; } set { Params[3] = value; } }

        public override object Clone() => new SensitivityDistributionBinomial() { Params = Params.ToArray() };
    }

    public class SensitivityDistributionUniform : SensitivityDistributionBase
    {
        /// <summary>
        /// Sets Max to 1, so a new Uniform spans 0 to 1; the other types start with every slot at
        /// zero.
        /// </summary>
        public SensitivityDistributionUniform()
        {
            Params[1] = 1.0;
        }

        public override SensitivityDistributionType Type => SensitivityDistributionType.Uniform;
        public override int ParamCount => 2;

        public override double GetValue(double[] p, VentityRandomServer sensitivityRandomServer)
        {
            var u = sensitivityRandomServer.NextDouble();
            var min = p[0];
            var max = p[1];
            // Linear map of u: with min 2, max 6 and u 0.25 the result is 2 + 0.25 * 4 = 3. If max
            // is below min, the same formula runs the range backwards.
            return min + u * (max - min);
        }

        /// <summary>
        /// The constructor writes 1 into a fresh array that the initializer then replaces, so the
        /// copy keeps the source's Max.
        /// </summary>
        public override object Clone() => new SensitivityDistributionUniform() { Params = Params.ToArray() };
    }

    public class SensitivityDistributionNormal : SensitivityDistributionBase
    {
        public override SensitivityDistributionType Type => SensitivityDistributionType.Normal;
        public override int ParamCount => 4;
        public override double GetValue(double[] p, VentityRandomServer sensitivityRandomServer)
        {
            // Min and Max bound a draw around Mean with spread StandardDeviation. A negative
            // deviation returns NaN before anything is drawn from the server.
            var min = p[0];
            var max = p[1];
            var mean = p[2];
            var dev = p[3];

            if (dev < 0)
                return double.NaN;

            // we want to sample from the normal, but the normal has no bounds,
            // so sample until we're within the given limits.
            const int retries = 2000;
            // Each try takes one draw from the server, so rejected samples advance the server's
            // sequence. When the bounds lie far from the mean, all 2000 tries can fail.
            for (var i = 0; i < retries; i++)
            {
                var sample = sensitivityRandomServer.Random_Normal(mean, dev);
                if (sample >= min && sample <= max)
                    return sample;
            }

            // still no luck? map back into range using the uniform distribution as a remapper, for lack of a better idea
            var u = sensitivityRandomServer.NextDouble();
            // When min equals max, this fallback returns min whatever u is.
            return min + u * (max - min);
        }

        public double Mean { get { return Params[2]; } set { Params[2] = value; } }
        public double StandardDeviation { get { return Params[3]; } set { Params[3] = value; } }

        public override object Clone() => new SensitivityDistributionNormal() { Params = Params.ToArray() };
    }
}
