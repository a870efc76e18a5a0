/*
 * Holds the editable setup of a sensitivity run: a name, a list of varied parameters each paired
 * with a sampling distribution, sampling settings, and where and in which format results are
 * written. Every part implements Clone, and ModelSensitivityConfig.Clone copies the parameters,
 * settings and results config through their own Clone methods, so the copy gets its own parameter
 * list, settings and results objects. Version is a change counter that callers bump through
 * NotifyItemChanged. Parameter lists compare by value, element by element in list order, and their
 * hash codes are built from the same fields that Equals compares.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SynoLio.Naming;
using SynoLio.Results;

namespace SynoLio.Sensitivity
{
    public class ModelSensitivityConfig : IModelSensitivityConfig, IModelAnalysisConfig
    {
        /// <summary>
        /// Shared static instances; SensitivityResultsConfig uses FTS_BINARY as its default format,
        /// and its extension matches the vsrp files the report serializer reads and writes.
        /// </summary>
        public static FileTypeSpecifier FTS_BINARY = new FileTypeSpecifier(".vsrp", "Binary");
        public static FileTypeSpecifier FTS_TIDY = new FileTypeSpecifier(".csv", "Tidy");

        /// <summary>
        /// Every section starts as a fresh default object, and each instance receives a newly
        /// generated Guid string.
        /// </summary>
        public ModelSensitivityConfig(string name)
        {
            Name = name;
            Parameters = new SensitivityParameters();
            Settings = new SensitivitySettings();
            ResultsCfg = new SensitivityResultsConfig();
            Guid = System.Guid.NewGuid().ToString();
        }

        public string Guid { get; set; }
        public int Version { get; set; }
        public string Name { get; set; }
        public ISensitivityParameters Parameters { get; set; }

        public ISensitivitySettings Settings { get; set; }

        public ISensitivityResultsConfig ResultsCfg { get; set; }

        /// <summary>
        /// Adds one per call, so a caller can detect edits by comparing a Version it saved earlier
        /// with the current one.
        /// </summary>
        public void NotifyItemChanged()
        {
            Version++;
        }

        /// <summary>
        /// The copy is built through the constructor, so it keeps Name and Version but gets a new
        /// Guid rather than the source's; each section is copied through its own Clone and cast
        /// back to its interface.
        /// </summary>
        public object Clone()
        {
            return new ModelSensitivityConfig(Name)
            {
                Version = Version,
                Parameters = (ISensitivityParameters) Parameters.Clone(),
                Settings = (ISensitivitySettings) Settings.Clone(),
                ResultsCfg = (ISensitivityResultsConfig) ResultsCfg.Clone()
            };
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class SensitivityResultsConfig : ISensitivityResultsConfig
    {
        public string Path { get; set; } = @".\Results";

        public FileTypeSpecifier FileFormat { get; set; } = ModelSensitivityConfig.FTS_BINARY;

        /// <summary>
        /// The copy holds the same Path string and the same FileFormat value as the source.
        /// </summary>
        public object Clone()
        {
            return new SensitivityResultsConfig
            {
                Path = Path,
                FileFormat = FileFormat
            };
        }
    }

    public class SensitivitySettings : ISensitivitySettings
    {
        /// <summary>
        /// DisplayName and Description from System.ComponentModel supply the labels and help text
        /// that property editors show; MaxSamples defaults to 200.
        /// </summary>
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

        [DisplayName("Max Tasks")]
        [Description("Maximum number of concurrent tasks")]
        public int? MaxTasks { get; set; }

        /// <summary>
        /// Copies every setting, so later edits to either instance do not show in the other.
        /// </summary>
        public object Clone()
        {
            return new SensitivitySettings
            {
                MaxSamples = MaxSamples,
                Seed = Seed,
                SamplingType = SamplingType,
                SameSeed = SameSeed,
                MaxTasks = MaxTasks,
            };
        }

        public override string ToString()
        {
            return SamplingType.ToString();
        }
    }

    public class SensitivityParameters : ISensitivityParameters
    {
        public IList<ISensitivityParameter> Items { get; } = new List<ISensitivityParameter>();

        /// <summary>
        /// Builds a new list and clones each item in order, so the copy shares no parameter objects
        /// with the source.
        /// </summary>
        public object Clone()
        {
            var p = new SensitivityParameters();
            foreach (var item in Items)
            {
                p.Items.Add((ISensitivityParameter) item.Clone());
            }

            return p;
        }

        public override string ToString()
        {
            return "<Params>";
        }

        public override bool Equals(object obj)
        {
            if (obj is SensitivityParameters objs)
            {
                return Equals(objs);
            }

            return false;
        }
        /// <summary>
        /// Equality is ordered: both lists need the same count and Items[i] must equal
        /// other.Items[i] at every index, so the same parameters in a different order compare
        /// unequal.
        /// </summary>
        protected bool Equals(SensitivityParameters other)
        {
            if (Items == null)
            {
                return other.Items == null;
            }

            if (other.Items == null || Items.Count() != other.Items.Count())
            {
                return false;
            }

            for (int i = 0; i < Items.Count; i++)
            {
                if (!Items.ElementAt(i).Equals(other.Items.ElementAt(i)))
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Sums item hashes, wrapping on overflow because of unchecked; the sum does not depend on
        /// order, which still agrees with Equals because equal lists hold equal items and so
        /// produce the same total.
        /// </summary>
        public override int GetHashCode()
        {
            return Items?.ToArray()?.Aggregate(0, (sum, item) => unchecked(sum + item.GetHashCode())) ?? 0;
        }
    }

    public class SensitivityParameter : ISensitivityParameter
    {
        /// <summary>
        /// New parameters start with a Uniform distribution built by the factory.
        /// </summary>
        public ISensitivityDistribution Distribution { get; set; } = SensitivityDistributionBase.GetDistribution(SensitivityDistributionType.Uniform);
        private string _entityType;
        public string NormalizedEntityType { get; private set; }
        /// <summary>
        /// Setting EntityType also recomputes NormalizedEntityType through the naming service; null
        /// or empty input stores null there.
        /// </summary>
        public string EntityType
        {
            get => _entityType;
            set
            {
                _entityType = value;
                NormalizedEntityType = string.IsNullOrEmpty(_entityType) ? null : NamingService.GetCollectionRuntimeNameFromCollectionName(_entityType);

            }
        }
        public string Variable { get; set; }
        public string EntityID { get; set; }

        /// <summary>
        /// EntityType is assigned through its setter, so the clone recomputes its own
        /// NormalizedEntityType; a null Distribution stays null in the copy.
        /// </summary>
        public object Clone()
        {
            return new SensitivityParameter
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

        /// <summary>
        /// Compares the raw EntityType, not its normalized form, together with Variable, EntityID
        /// and Distribution.
        /// </summary>
        protected bool Equals(SensitivityParameter other)
        {
            if (other == null)
            {
                return false;
            }

            return string.Equals(Variable, other.Variable) &&
                   string.Equals(EntityType, other.EntityType) &&
                   string.Equals(EntityID, other.EntityID) &&
                   Distribution.Equals(other.Distribution);
        }
        /// <summary>
        /// Combines the same four fields Equals uses with the multiply-by-397-then-xor pattern; a
        /// null field is skipped instead of mixed in, so the running value carries over unchanged.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;

            if (Distribution != null)
            {
                hashCode = (hashCode * 397) ^ Distribution.GetHashCode();
            }

            if (Variable != null)
            {
                hashCode = (hashCode * 397) ^ Variable.GetHashCode();
            }

            if (EntityType != null)
            {
                hashCode = (hashCode * 397) ^ EntityType.GetHashCode();
            }

            if (EntityID != null)
            {
                hashCode = (hashCode * 397) ^ EntityID.GetHashCode();
            }

            return hashCode;
        }
    }
}
