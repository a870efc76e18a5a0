/*
 * Whether payoff values are left as they are or logarithmic.
 */
namespace VentityGlobals
{
    public enum PayoffTransform
    {
        None, 
        Logarithmic
    }
}
