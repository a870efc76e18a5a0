/*
 * Modes for table lookups such as max, min, area, slope and extrapolation; LookupMaxValue, not
 * Unknown, is zero.
 */
namespace VentityGlobals
{
    public enum TableMode
    {
        LookupMaxValue,
        LookupMinValue,
        LookupArea,
        LookupInvert,
        LookupSlope,
        LookupExtrapolate,
        LookupForward,
        LookupBackward,
        LookupBounded,
        LookupMaxValueByRange,
        LookupMinValueByRange,
        LookupAreaByRange,
        Unknown
    }
}
