/*
 * Enumerations for tolerance kind and for payoff distribution, transform and timing, plus the two
 * item contracts of an optimization: payoff items that pair an entity variable with a comparison
 * entity variable under a transform, timing, distribution and optional weight, and parameters with
 * optional min, max, initial value and tolerance.
 */
using System;
using SynoLio.Utils;

namespace SynoLio.Results
{
    // defines a tolerance type
    public enum ToleranceType
    {
        /// <summary>
        /// Explicit values 0, 1 and 2 keep each member's number fixed even if members are
        /// reordered.
        /// </summary>
        Fractional = 0,
        Discrete = 1,
        Absolute = 2
    }



    // defines a distribution
    public enum PayoffDistribution
    {
        Normal,
        Gaussian,
        Robust,
        Cauchy,
        Huber,
        Poisson,
        Binomial
    }

    public enum PayoffTransform
    {
        None, 
        Logarithmic
    }



    // defines timing of payoff
    public enum PayoffTiming
    {
        Always,
        Initial,
        Final
    }


    public interface IOptimizationPayoffItem : ICloneable
    {
        /// <summary>
        /// The read-only normalized type name sits beside the settable EntityType.
        /// </summary>
        string NormalizedEntityType { get; }
        string EntityType { get; set; }
        string EntityKey { get; set; }
        string Variable { get; set; }
        string CompareEntityType { get; set; }
        string CompareEntityKey { get; set; }
        string CompareVariable { get; set; }
        PayoffTransform Transform { get; set; }
        PayoffTiming Timing { get; set; }
        PayoffDistribution Distribution { get; set; }
        /// <summary>
        /// Weight is nullable, so an item may carry no weight at all.
        /// </summary>
        double? Weight { get; set; }
    }

    public interface IOptimizationParameter : ICloneable
    {
        /// <summary>
        /// normalized name of the EntityType
        /// </summary>
        string NormalizedEntityType { get; }
        string EntityType { get; set; }
        string EntityID { get; set; }
        string Variable { get; set; }
        /// <summary>
        /// Min, Max, Initial and Tolerance are all nullable; only ToleranceType always has a value.
        /// </summary>
        double? Min { get; set; }
        double? Max { get; set; }
        double? Initial { get; set; }
        double? Tolerance { get; set; }
        ToleranceType ToleranceType { get; set; }
    }

}
