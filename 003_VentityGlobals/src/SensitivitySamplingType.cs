/*
 * Ways to sample parameters for sensitivity; Multivariate is the zero default.
 */
namespace VentityGlobals
{
    public enum SensitivitySamplingType
    {
        Multivariate, 

        Univariate, 

        LatinHypercube, 

        Grid
    }
}
