/*
 * Defines an optimization setup and the per-run records derived from it. ModelOptimizationConfig
 * groups a payoff list of weighted items, a parameter list and a Powell optimizer settings object,
 * and its Clone copies each child through the child's own Clone. The item and settings classes
 * give value equality and matching hash codes over their fields, and the two list classes compare
 * items pairwise in order. OptimizationParameterInfo and PayoffInfo turn one parameter or payoff
 * item into a flat record with normalized entity-type names, a time and filled-in defaults such as
 * the effective tolerance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SynoLio.Results
{
    public class ModelOptimizationConfig : IModelOptimizationConfig
    {
        /// <summary>
        /// Each new config starts as a Policy optimization with a fresh GUID string, empty payoff
        /// and parameter lists and default Powell settings; Version starts at 0.
        /// </summary>
        public ModelOptimizationConfig(string name)
        {
            Type = OptimizationType.Policy;
            Guid = System.Guid.NewGuid().ToString();
            Name = name;
            Payoff = new OptimizationPayoff();
            Parameters = new OptimizationParameters();
            Optimizer = new PowellOptimizer();
        }
        public OptimizationType Type { get; set; }
        public string Guid { get; set; } // config guid

        /// <summary>
        /// Within this class it is incremented only by NotifyItemChanged, and Clone copies it.
        /// </summary>
        public int Version { get; set; }

        public string Name { get; set; }
        public IOptimizationPayoff Payoff { get; set; }
        public IOptimizationParameters Parameters { get; set; }
        public IOptimizer Optimizer { get; set; }

        public void NotifyItemChanged()
        {
            Version++;
        }
        /// <summary>
        /// The constructor call gives the clone a new Guid, since the initializer does not copy it.
        /// Type, Version and Name carry over, and the optimizer, payoff and parameters are cloned
        /// rather than shared.
        /// </summary>
        public object Clone()
        {
            return new ModelOptimizationConfig(Name)
            {
                // levels
                Type = Type,

                // versioning
                Version = Version,

                // children
                Optimizer = (IOptimizer)Optimizer.Clone(),
                Payoff = (IOptimizationPayoff)Payoff.Clone(),
                Parameters = (IOptimizationParameters)Parameters.Clone(),
            };
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class PayoffItem : IOptimizationPayoffItem
    {
        private string _entityType;
        /// <summary>
        /// Compares every field, strings with ordinal equality and Weight as a nullable double, so
        /// a null Weight matches only another null Weight.
        /// </summary>
        protected bool Equals(PayoffItem other)
        {
            if (other == null) return false;

            return Weight == other.Weight
              && string.Equals(EntityType, other.EntityType)
              && string.Equals(EntityKey, other.EntityKey)
              && string.Equals(Variable, other.Variable)
              && string.Equals(CompareEntityType, other.CompareEntityType)
              && string.Equals(CompareEntityKey, other.CompareEntityKey)
              && string.Equals(CompareVariable, other.CompareVariable)
              && Transform == other.Transform
              && Timing == other.Timing
              && CompareEntityType == other.CompareEntityType
              && CompareEntityKey == other.CompareEntityKey
              && CompareVariable == other.CompareVariable
              && Distribution == other.Distribution;
        }

        /// <summary>
        /// Mixes fields by multiplying the running value by 397 and XOR-ing in the next hash. Null
        /// strings and a null Weight are skipped rather than mixed in as 0, so with all of them
        /// null the result depends only on Timing, Distribution and Transform. Items that are equal
        /// under Equals give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 0;
            if (EntityType != null) hashCode = EntityType?.GetHashCode() ?? 0;
            if (EntityKey != null) hashCode = (hashCode * 397) ^ EntityKey.GetHashCode();
            if (Variable != null) hashCode = (hashCode * 397) ^ Variable.GetHashCode();
            if (Weight != null) hashCode = (hashCode * 397) ^ Weight.GetHashCode();
            hashCode = (hashCode * 397) ^ Timing.GetHashCode();
            hashCode = (hashCode * 397) ^ Distribution.GetHashCode();
            hashCode = (hashCode * 397) ^ Transform.GetHashCode();
            if (CompareEntityType != null) hashCode = (hashCode * 397) ^ CompareEntityType.GetHashCode();
            if (CompareEntityKey != null) hashCode = (hashCode * 397) ^ CompareEntityKey.GetHashCode();
            if (CompareVariable != null) hashCode = (hashCode * 397) ^ CompareVariable.GetHashCode();
            return hashCode;
        }

        public string NormalizedEntityType { get; set; }
        
        /// <summary>
        /// Each assignment also recomputes NormalizedEntityType through the naming service. A value
        /// set on NormalizedEntityType directly is overwritten by the next EntityType assignment,
        /// and Clone goes through this setter as well.
        /// </summary>
        public string EntityType
        {
            get => _entityType;
            set
            {
                _entityType = value;
                NormalizedEntityType = Naming.NamingService.GetCollectionRuntimeNameFromCollectionName(_entityType);
            }
        }
        public string Variable { get; set; }
        public string EntityKey { get; set; }
        public string CompareEntityType { get; set; }
        public string CompareVariable { get; set; }
        public string CompareEntityKey { get; set; }
        public PayoffTransform Transform { get; set; }
        public PayoffTiming Timing { get; set; }
        public PayoffDistribution Distribution { get; set; }
        public double? Weight { get; set; }
        public object Clone()
        {
            return new PayoffItem
            {
                EntityType = EntityType,
                EntityKey = EntityKey,
                Variable = Variable,
                Weight = Weight,
                Timing = Timing,
                Distribution = Distribution,
                Transform = Transform,
                CompareEntityKey = CompareEntityKey,
                CompareEntityType = CompareEntityType,
                CompareVariable = CompareVariable,
            };
        }

        public override bool Equals(object obj)
        {
            return (obj as PayoffItem) is PayoffItem other && Equals(other);
        }
        
    }
    public class OptimizationPayoff : IOptimizationPayoff
    {
        /// <summary>
        /// Two payoffs are equal when their item lists have the same length and the items match
        /// pairwise in the same position; the summed hash below does not depend on order.
        /// </summary>
        protected bool Equals(OptimizationPayoff other)
        {
            if (Items == null)
            {
                return other.Items == null;
            }
            else
            {
                if (Items.Count() != other.Items.Count()) return false;
                for (int i = 0; i < Items.Count; i++)
                {
                    if (!Items.ElementAt(i).Equals(other.Items.ElementAt(i)))
                        return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Only the items are hashed, so two equal payoffs give the same hash code.
            return Items != null ? Items.Aggregate(0, (sum, item) => unchecked(sum + item.GetHashCode())) : 0;
        }

        public IList<IOptimizationPayoffItem> Items { get; } = new List<IOptimizationPayoffItem>();
        /// <summary>
        /// An empty payoff prints as an empty string and any other as a fixed marker, so the text
        /// shows only whether items exist.
        /// </summary>
        public override string ToString()
        {
            if (!Items.Any()) return "";
            return "<Payoff>";
        }

        /// <summary>
        /// Items has no setter, so the copy is filled by adding a clone of each item to its list.
        /// </summary>
        public object Clone()
        {
            var cpy = new OptimizationPayoff();
            foreach (var item in Items)
            {
                cpy.Items.Add((IOptimizationPayoffItem)item.Clone());
            }

            return cpy;
        }

        public override bool Equals(object obj)
        {
            return (obj as OptimizationPayoff) is OptimizationPayoff other && Equals(other);
        }
    }

    public class OptimizationParameters : IOptimizationParameters
    {
        public override string ToString()
        {
            return "<Params>";
        }

        public object Clone()
        {
            // Each parameter is cloned, so editing the copy's parameters leaves this list
            // unchanged.
            var cpy = new OptimizationParameters();
            foreach (var item in Items)
            {
                cpy.Items.Add((IOptimizationParameter)item.Clone());
            }

            return cpy;
        }

        public override bool Equals(object obj)
        {
            return (obj as OptimizationParameters) is OptimizationParameters other && Equals(other);
        }

        protected bool Equals(OptimizationParameters other)
        {
            if (Items == null)
            {
                return other.Items == null;
            }
            else
            {
                if (Items.Count() != other.Items.Count()) return false;
                for (int i = 0; i < Items.Count; i++)
                {
                    if (!Items.ElementAt(i).Equals(other.Items.ElementAt(i)))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The hash is the sum of item hashes, so it ignores order although Equals does not; the
        /// sum wraps on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            return Items?.ToArray()?.Aggregate(0, (sum, item) => unchecked(sum + item.GetHashCode())) ?? 0;
        }

        /// <summary>
        /// Unlike the payoff's Items, this list has a setter and can be replaced as a whole; it
        /// defaults to an empty list.
        /// </summary>
        public IList<IOptimizationParameter> Items { get; set; } = new List<IOptimizationParameter>();
    }

    public class OptimizationParameter : IOptimizationParameter
    {
        private string _entityType;
        /// <summary>
        /// Min, Max, Initial and Tolerance are nullable doubles, so null equals null and null never
        /// equals a number; strings compare ordinally.
        /// </summary>
        protected bool Equals(OptimizationParameter other)
        {
            if (other == null) return false;

            if (
                string.Equals(EntityType, other.EntityType)
                && string.Equals(EntityID, other.EntityID)
                && string.Equals(Variable, other.Variable)
                && Min.Equals(other.Min)
                && Max.Equals(other.Max)
                && Initial.Equals(other.Initial)
                && Tolerance.Equals(other.Tolerance)
                && ToleranceType == other.ToleranceType
                ) return true;
            return false;
        }

        /// <summary>
        /// Starting from 0, the four numbers and ToleranceType are always mixed in, then each of
        /// the three strings that is not null, using the same multiply-by-397 and XOR step as
        /// PayoffItem.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 0;
            hashCode = (hashCode * 397) ^ Min.GetHashCode();
            hashCode = (hashCode * 397) ^ Max.GetHashCode();
            hashCode = (hashCode * 397) ^ Initial.GetHashCode();
            hashCode = (hashCode * 397) ^ Tolerance.GetHashCode();
            hashCode = (hashCode * 397) ^ (int)ToleranceType;
            if (EntityType != null) hashCode = (hashCode * 397) ^ (EntityType?.GetHashCode() ?? 0);
            if (EntityID != null) hashCode = (hashCode * 397) ^ (EntityID?.GetHashCode() ?? 0);
            if (Variable != null) hashCode = (hashCode * 397) ^ (Variable?.GetHashCode() ?? 0);
            return hashCode;
        }

        public string NormalizedEntityType { get; set; }

        /// <summary>
        /// Same coupling as PayoffItem.EntityType: each assignment recomputes NormalizedEntityType.
        /// </summary>
        public string EntityType
        {
            get => _entityType;
            set
            {
                _entityType = value;
                NormalizedEntityType = Naming.NamingService.GetCollectionRuntimeNameFromCollectionName(_entityType);
            }
        }
        public string Variable { get; set; }
        public string EntityID { get; set; }
        public double? Min { get; set; }
        public double? Max { get; set; }
        public double? Initial { get; set; }
        public double? Tolerance { get; set; }
        public ToleranceType ToleranceType { get; set; }

        public object Clone()
        {
            return new OptimizationParameter
            {
                EntityType = EntityType,
                EntityID = EntityID,
                Variable = Variable,
                Min = Min,
                Max = Max,
                Initial = Initial,
                Tolerance = Tolerance,
                ToleranceType = ToleranceType
            };
        }

        /// <summary>
        /// Builds a bound expression: Min 0, Max 10, no EntityID, EntityType Tank and Variable
        /// Level give "0 &lt;= Tank.Level &lt;= 10". A missing bound drops its side, a non-empty
        /// EntityID replaces EntityType, and numbers use the current culture's formatting.
        /// </summary>
        public override string ToString()
        {
            var s = string.Empty;
            if (Min != null)
            {
                s += Min.Value.ToString() + " <= ";
            }

            s += string.IsNullOrEmpty(EntityID) ? EntityType : EntityID;

            s += ("." + Variable);

            if (Max != null)
            {
                s += " <= " + Max.Value.ToString();
            }

            return s;
        }

        public override bool Equals(object obj)
        {
            return (obj as OptimizationParameter) is OptimizationParameter other && Equals(other);
        }
    }

    public class PowellOptimizer : IOptimizer
    {
        /// <summary>
        /// Equality and the hash cover the same seven settings; Name is constant and is left out.
        /// </summary>
        protected bool Equals(PowellOptimizer other)
        {
            return MaxIterations == other.MaxIterations &&
                   PassLimit == other.PassLimit
                   && FractionalTolerance.Equals(other.FractionalTolerance)
                   && ToleranceMultiplier.Equals(other.ToleranceMultiplier)
                   && AbsoluteTolerance.Equals(other.AbsoluteTolerance)
                   && ScaleAbsolute.Equals(other.ScaleAbsolute)
                   && SameSeed.Equals(other.SameSeed);
        }


        public override int GetHashCode()
        {
            return
                ((((((((MaxIterations * 397) ^ PassLimit) * 397) ^ FractionalTolerance.GetHashCode()) * 397) ^
                  ToleranceMultiplier.GetHashCode()) * 397 ^ AbsoluteTolerance.GetHashCode()) * 397 ^
                ScaleAbsolute.GetHashCode()) * 397 ^ SameSeed.GetHashCode();
        }

        public string Name => "Powell";
        /// <summary>
        /// The DisplayName and Description attributes supply labels and help text that can be read
        /// through System.ComponentModel.
        /// </summary>
        [DisplayName("Max Iterations")]
        public int MaxIterations { get; set; }

        [DisplayName("Pass Limit")]
        public int PassLimit { get; set; }

        [DisplayName("Fractional Tolerance")]
        public double FractionalTolerance { get; set; }

        [DisplayName("Tolerance Multiplier")]
        public double ToleranceMultiplier { get; set; }

        [DisplayName("Absolute Tolerance")]
        public double AbsoluteTolerance { get; set; }

        [DisplayName("Absolute Scale")]
        public double ScaleAbsolute { get; set; }
        public override string ToString()
        {
            return Name;
        }

        public object Clone()
        {
            return new PowellOptimizer
            {
                MaxIterations = MaxIterations,
                PassLimit = PassLimit,
                FractionalTolerance = FractionalTolerance,
                ToleranceMultiplier = ToleranceMultiplier,
                AbsoluteTolerance = AbsoluteTolerance,
                ScaleAbsolute = ScaleAbsolute,
                SameSeed = SameSeed
            };
        }
        [DisplayName("Same Seed")]
        [Description("Use the same seed across all iterations")]
        public bool SameSeed { get; set; } = true;
        /// <summary>
        /// Defaults are absolute tolerance 1, fractional tolerance 3E-4, up to 10000 iterations,
        /// multiplier 21, absolute scale 0 and pass limit 2; SameSeed is true from its initializer.
        /// </summary>
        public PowellOptimizer()
        {
            AbsoluteTolerance = 1;
            FractionalTolerance = 3E-4;
            MaxIterations = 10000;
            ToleranceMultiplier = 21;
            ScaleAbsolute = 0;
            PassLimit = 2;
        }

        public override bool Equals(object obj)
        {
            return (obj as PowellOptimizer) is PowellOptimizer other && Equals(other);
        }
    }
    
    /// <summary>
    /// Snapshot of one optimization parameter for a run, with the entity type normalized from user
    /// input form and the tolerance resolved against the optimizer settings.
    /// </summary>
    public class OptimizationParameterInfo : Baseinfo
    {
        public ToleranceType ToleranceType;
        public double? Tolerance;
        public double? Min;
        public double? Max;
        public double? InitialValue;
        /// <summary>
        /// Starts at the initial value, or at 0 when no initial value is set.
        /// </summary>
        public double BestValue;
        public double ActualTolerance { get; set; }
        public double UsedTolerance { get; set; }

        /// <summary>
        /// Same as passing time 0 and no calendar time.
        /// </summary>
        public OptimizationParameterInfo(IOptimizationParameter p, IModelOptimizationConfig opt)
            : this(p, opt, 0)
        {
        }

        /// <summary>
        /// Time falls back to 0 and CalendarTime to DateTime.MinValue when not given.
        /// </summary>
        public OptimizationParameterInfo(IOptimizationParameter p, IModelOptimizationConfig opt, double? time = null, DateTime? calendarTime = null)
        {
            ToleranceType = p.ToleranceType;
            ActualTolerance = getActualTolerance(p, opt);
            Tolerance = p.Tolerance;
            Min = p.Min;
            Max = p.Max;
            InitialValue = p.Initial;
            BestValue = InitialValue.GetValueOrDefault();
            EntityType = NormalizeName(p.EntityType);
            EntityKey = p.EntityID;
            Variable = p.Variable;
            Time = time.GetValueOrDefault();
            CalendarTime = calendarTime ?? DateTime.MinValue;
        }

        /// <summary>
        /// The parameter's own tolerance wins. Otherwise Discrete uses 1, Absolute uses the
        /// optimizer's AbsoluteTolerance and Fractional its FractionalTolerance, so a Fractional
        /// parameter with no tolerance under default Powell settings gives 0.0003. Any other
        /// ToleranceType gives 1.
        /// </summary>
        private double getActualTolerance(IOptimizationParameter item, IModelOptimizationConfig opt)
        {
            var actualTolerance = 1.0;
            switch (item.ToleranceType)
            {
                case ToleranceType.Discrete:
                    actualTolerance = item.Tolerance ?? 1.0;
                    break;
                case ToleranceType.Absolute:
                    actualTolerance = item.Tolerance ?? opt.Optimizer.AbsoluteTolerance;
                    break;
                case ToleranceType.Fractional:
                    actualTolerance = item.Tolerance ?? opt.Optimizer.FractionalTolerance;
                    break;
            }

            return actualTolerance;
        }
    }

    /// <summary>
    /// Fields shared by the per-run parameter and payoff records; the derived constructors fill
    /// entity, key, variable and time and leave VariableIndex and IsSingular at their defaults.
    /// </summary>
    public class Baseinfo
    {
        public string EntityType { get; set; }
        public string EntityKey { get; set; }
        public string Variable { get; set; }

        public int? VariableIndex { get; set; }

        public double Time { get; set; }
        public DateTime CalendarTime { get; set; }

        public bool IsSingular { get; set; }
        /// <summary>
        /// Both derived constructors pass entity type names through here, so EntityType and
        /// CompareEntityType hold normalized names rather than the raw input.
        /// </summary>
        protected string NormalizeName(string edtName)
        {
            return Naming.VarNameNormalizer.FromUserInputForm(edtName, false);
        }
    }

    public class PayoffInfo : Baseinfo
    {
        /// <summary>
        /// The source payoff item is kept alongside the copied fields.
        /// </summary>
        IOptimizationPayoffItem p;

        public PayoffInfo(IOptimizationPayoffItem p)
            : this(p, 0)
        { }
        /// <summary>
        /// A null EntityKey becomes an empty string, and a null CompareEntityKey falls back to that
        /// EntityKey, so both null gives two empty strings. The compare entity type is normalized
        /// the same way as the main one.
        /// </summary>
        public PayoffInfo(IOptimizationPayoffItem p, double? time = null, DateTime? eCalendarTime = null)
        {
            this.p = p;
            Time = time.GetValueOrDefault();
            CalendarTime = eCalendarTime ?? DateTime.MinValue;
            EntityType = NormalizeName(p.EntityType);
            EntityKey = p.EntityKey ?? "";
            Variable = p.Variable;
            CompareEntityType = NormalizeName(p.CompareEntityType);
            CompareVariable = p.CompareVariable;
            CompareEntityKey = p.CompareEntityKey ?? EntityKey;
            Weight = p.Weight;
            Transform = p.Transform;
            Distribution = p.Distribution;
            Timing = p.Timing;
        }

        public double? Weight { get; set; }
        public string CompareEntityType { get; set; }
        public string CompareEntityKey { get; set; }
        public string CompareVariable { get; set; }
        public PayoffTiming Timing { get; set; }
        public PayoffDistribution Distribution { get; set; }
        public PayoffTransform Transform { get; set; }
    }
}
