/*
 * How a tolerance is measured: fractional, discrete or absolute; Fractional is default.
 */
namespace VentityGlobals
{
    public enum ToleranceType
    {
        Fractional = 0,
        Discrete,
        Absolute
    }
}
