/*
 * The two kinds of optimization: Calibration or Policy, Calibration being default.
 */
namespace VentityGlobals
{
    public enum OptimizationType
    {
        Calibration,
        Policy,
    }
}
