using System;
using SynoLio.Utils;
namespace SynoLio.Sensitivity
{
    /// <summary>
    /// Defines a distribution
    /// </summary>
    public enum SensitivityDistributionType
    {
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
        /// <summary>
        /// Vector draws from supplied values rather than a parametric formula.
        /// </summary>
        Vector
    }

    /// <summary>
    /// Min and Max bound the sampled value; the meaning of Params depends on Type.
    /// </summary>
    public interface ISensitivityDistribution : ICloneable
    {
        /// <summary>
        /// the type of distribution
        /// </summary>
        SensitivityDistributionType Type { get; }

        /// <summary>
        /// minimum value
        /// </summary>
        double Min { get; set; }

        /// <summary>
        /// Maximum value
        /// </summary>
        double Max { get; set; }

        /// <summary>
        /// Distribution parameters
        /// </summary>
        double[] Params { get; set; }


        /// <summary>
        /// This method is currently used only for sensitivity parameter initialization
        /// </summary>
        /// <param name="sensitivityRandomServer"></param>
        /// <returns></returns>
        double GetValue(VentityRandomServer sensitivityRandomServer);

        /// <summary>
        /// get random value with specified parameters
        /// </summary>
        /// <param name="p"></param>
        /// <param name="sensitivityRandomServer"></param>
        /// <returns></returns>
        double GetValue(double[] p, VentityRandomServer sensitivityRandomServer);

    }
}
