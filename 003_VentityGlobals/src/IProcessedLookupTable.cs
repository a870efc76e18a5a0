/*
 * Returns a y value for x, with an index passed by reference.
 */
namespace VentityGlobals
{
    public interface IProcessedLookupTable
    {
        double GetYValue(double x, ref int index);
    }
}
