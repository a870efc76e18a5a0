/*
 * When a payoff applies: always, initially, or at the end.
 */
namespace VentityGlobals
{
    public enum PayoffTiming
    {
        Always,
        Initial,
        Final
    }
}
