/*
 * Period options for CustomPeriod: none, monthly, or annual.
 */
namespace VentityGlobals
{
    public enum CustomPeriod
    {
        None,
        Monthly,
        Annual
    }
}
