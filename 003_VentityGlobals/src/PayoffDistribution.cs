/*
 * Distribution choices for a payoff, with Normal as the default.
 */
namespace VentityGlobals
{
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
}
