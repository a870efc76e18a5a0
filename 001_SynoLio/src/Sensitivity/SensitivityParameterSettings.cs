using System;
using SynoLio.Utils;

namespace SynoLio.Sensitivity
{
    /// <summary>
    /// Sensitivity sampling 
    /// </summary>
    public enum SensitivitySamplingType
    {
        /// <summary>
        /// Multivariate takes the Cartesian product of parameter values and grows fastest with the
        /// number of parameters.
        /// </summary>
        Multivariate,
        Univariate,
        LatinHypercube,
        Grid
    }

    /// <summary>
    /// Seed applies only when SameSeed is true; otherwise each run uses its own seed.
    /// </summary>
    public interface ISensitivitySettings : ICloneable
    {

        /// <summary>
        /// Random seed used by sensitivity (Must set <see cref="SameSeed"/> to <c>True</c> to use).
        /// </summary>
        int? Seed { get; set; }
        
        /// <summary>
        /// if set to <c>True</c> then sensitivity will use the same <see cref="Seed"/> for each run
        /// </summary>
        bool SameSeed { get; set; }

        /// <summary>
        /// The maximum number of model runs 
        /// </summary>
        int MaxSamples { get; set; }

        /// <summary>
        /// Sampling type used for parameter variations
        /// <example>
        /// <list type="ordered">
        /// <item><description>Multivariate (Cartesian)</description></item>
        /// <item><description>Univariate (2N+2^n paired|2+pN*2N solitary)</description></item>
        /// <item><description>Latin Hypercube</description></item>
        /// <item><description>Grid</description></item>
        /// </list>
        /// </example>
        /// </summary>
        SensitivitySamplingType SamplingType { get; set; }

        /// <summary>
        /// Maximum number of concurrent model runs
        /// </summary>
        int? MaxTasks { get; set; }

    }
}
