/*
 * Distributions a sensitivity parameter can use; Uniform is explicitly zero, so it is the default.
 */
namespace VentityGlobals
{
    public enum SensitivityDistributionType
    {
        Uniform = 0,
        Normal,
        Binomial,
        NegativeBinomial,
        Exponential,
        Poisson,
        Gamma,
        Triangular,
        Beta,
        Weibull,
        Vector,
    }
}
