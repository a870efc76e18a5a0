using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;
using SynoLio.Sensitivity;

namespace SynoLio.Results
{
    /// <summary>
    /// Basic Sensitivity&Ved design.  IModelSensitivityConfig needs:
    /// Management for model code state (Not interfaced yet): DataKeys{GetDataKey,SetDataKey}, WorkingDirectory, Mode{IsCapital,IsMina,SoilConfigEnabled}...description
    /// </summary>
    public interface IModelSensitivityConfig : IModelAnalysisConfig, ICloneable
    {
        /// <summary>
        /// What to call all runs done (e.g. Run.db file name).
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// 4 parameter groups: ExternalVars/NonVars/Trace/Legacy (Legacy is processed in native)
        /// </summary>
        ISensitivityParameters Parameters { get; set; }

        /// <summary>
        /// ini file settings for sampling type etc.
        /// </summary>
        ISensitivitySettings Settings { get; set; }

        /// <summary>
        /// Test time/timestep.
        /// </summary>
        ISensitivityTimeConfig TimeCfg { get; set; }

        /// <summary>
        /// Results configuration.
        /// </summary>
        ISensitivityResultsConfig ResultsCfg { get; set; }
        void NotifyItemChanged();
    }

    /// <summary>
    /// Parameter distribution used by all parameters.
    /// </summary>
    public interface ISensitivityDistribution : ICloneable
    {
        /// <summary>
        /// Distribution type.
        /// </summary>
        SensitivityDistributionType Type { get; }

        /// <summary>
        /// Min distribution value.
        /// </summary>
        double Min { get; set; }

        /// <summary>
        /// Max distribution value.
        /// </summary>
        double Max { get; set; }

        /// <summary>
        /// Extra parameters.
        /// </summary>
        double[] Params { get; set; }

        /// <summary>
        /// Return random number in this dist. sensitivityRandomServer is per IAnalysisRuntimeTaskDj.SamplingSeed.
        /// </summary>
        double GetValue(VentityRandomServer sensitivityRandomServer);

        /// <summary>
        /// If sample based generator, return its quantile p. sensitivityRandomServer is per IAnalysisRuntimeTaskDj.SamplingSeed.
        /// </summary>
        double GetValue(double[] p, VentityRandomServer sensitivityRandomServer);
    }

    /// <summary>
    /// A parameter have a distribution and a model entity value to vary.
    /// </summary>
    public interface ISensitivityParameter : ICloneable
    {
        /// <summary>
        /// Normalized entity type.Spaces removed (e.g. MGT_Event).
        /// </summary>
        string NormalizedEntityType { get; }

        /// <summary>
        /// Entity type (e.g. MGT Event).
        /// </summary>
        string EntityType { get; set; }

        /// <summary>
        /// Entity name to identify a runtime instance (e.g. "event #1#").
        /// </summary>
        string EntityID { get; set; }

        /// <summary>
        /// Variable to override in ActInit().
        /// </summary>
        string Variable { get; set; }

        /// <summary>
        /// The associated statistical distribution for this parameter.
        /// </summary>
        ISensitivityDistribution Distribution { get; set; }
    }

    /// <summary>
    /// List of parameter groups.
    /// </summary>
    public interface ISensitivityParameters : ICloneable
    {
        /// <summary>
        /// List of parameters.  Add or remove parameters from this list.
        /// </summary>
        IList<ISensitivityParameter> Items { get; }
    }

    /// <summary>
    /// Results file settings.
    /// </summary>
    public interface ISensitivityResultsConfig : ICloneable
    {
        /// <summary>
        /// Results file path (e.g. 'some dir/Run.ved')
        /// </summary>
        string Path { get; set; }

        /// <summary>
        /// Results file type.
        /// </summary>
        FileTypeSpecifier FileFormat { get; set; }

        /// <summary>
        /// Micromanaging file save. In memory results when false...(That should be model runtime task specific)
        /// </summary>
        bool InMemory { get; set; }
    }

    /// <summary>
    /// Statisical sampling ini settings.
    /// </summary>
    public interface ISensitivitySettings : ICloneable
    {
        /// <summary>
        /// Sampling seed.
        /// </summary>
        int? Seed { get; set; }

        /// <summary>
        /// In a batch process, should 2nd/etc run start with the very next number in the "seed sequence".
        /// </summary>
        bool SameSeed { get; set; }

        /// <summary>
        /// If a parameter distribution is sample based, this is the sample size.
        /// </summary>
        int MaxSamples { get; set; }

        /// <summary>
        /// Sampling method. Normalize distributions and different univariate sampling methods.
        /// </summary>
        SensitivitySamplingType SamplingType { get; set; }
    }

    /// <summary>
    /// Initial void Simulation model execution time and timestep.
    /// </summary>
    public interface ISensitivityTimeConfig : ICloneable
    {
        /// <summary>
        /// Simulation Model timestep.  (Increment in Sim model off overall simulation execution time)
        /// </summary>
        double TimeStep { get; set; }

        /// <summary>
        /// Simulation model time in Void seconds
        /// </summary>
        double InitialTime { get; set; }

        /// <summary>
        /// Void simulation time in seconds
        /// </summary>
        double FinalTime { get; set; }

        /// <summary>
        /// Initial simulation time in calendar time
        /// </summary>
        DateTime InitialCalendarTime { get; set; }

        /// <summary>
        /// Simulation Model end time stated as Calendar time.
        /// </summary>
        DateTime FinalCalendarTime { get; set; }
    }

    /// <summary>
    /// Statistical distribution types.
    /// </summary>
    public enum SensitivityDistributionType
    {
        /// <summary>
        /// Members are numbered from 0 in this order, so Uniform is the default of an unset value.
        /// Inserting or reordering members changes the meaning of any value kept as an integer.
        /// </summary>
        Uniform,
        Normal,
        Binomial,
        NegativeBinomial,
        Exponential,
        Poisson,
        Gamma,
        Triangular,
        Beta,
        Weibull,
        Vector
    }

    /// <summary>
    /// Sampling methods.
    /// </summary>
    public enum SensitivitySamplingType
    {
        /// <summary>
        /// Multivariate is 0 and so the default of an unset value; the same numbering rule applies
        /// as for SensitivityDistributionType.
        /// </summary>
        Multivariate,
        Univariate,
        LatinHypercube,
        Grid
    }
}
