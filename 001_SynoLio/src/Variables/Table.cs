using SynoLio.Context;
using SynoLio.Entity;
using SynoLio.Variables;

namespace SynoLio.Variables
{
    /// <summary>
    /// What the Tables mean and do
    /// </summary>
    public enum TableMode
    {
        /// <summary>
        /// This lookup returns the 'maximum y' value between the two points bracketed by X.
        /// </summary>
        LookupMaxValue,

        /// <summary>
        /// This lookup returns the 'minimum y' value between the two points bracketed by X.
        /// </summary>
        LookupMinValue,
        /// <summary>
        /// This lookup function calculates the area under a look-up function and retains this areas
        /// value between X values. For example, suppose I wanted to get the average temperature between
        /// 6am - 9am in a lookup function mapping X (time) to Y (temperature). I can get the area, carried
        /// forward between the times 6 and 9 and divide by 3 to get the average temperature.
        /// </summary>
        LookupArea,

        /// <summary>
        /// Returns the x value that is in between the supplied x values with that y value. For example, is 
        /// mapping time to velocity, it would return the x value (time) of the point halfway between the beginning
        /// and the end when v=0.5.
        /// </summary>
        LookupInvert,

        /// <summary>
        /// This lookup returns the change in 'y' / finite difference.
        /// </summary>
        LookupSlope,

        /// <summary>
        /// Eh, you can specify this, but in reality, VE extrapolates by default.
        /// When you specify a value outside of the range of mapped x-values in a lookup function, 
        /// the max(or min) value is returned.
        /// </summary>
        LookupExtrapolate,

        /// <summary>
        /// When you supply a value X1  that is inbetween two given values, for example X1 + add0 and X2,
        /// where there is a mapped value with the key X2, this lookup returns the y value of
        /// the largest x2 below X2 (closest to X2).
        /// </summary>
        LookupForward,
        /// <summary>
        /// When you supply a value X1  that is inbetween two given values, for example X1 + add0 and X2,
        /// where there is a mapped value with the key X2, this lookup returns the y value of
        /// the largest x1 above X1 (closest to X1).
        /// </summary>
        LookupBackward,


        /// <summary>
        /// Of the bounded lookup values (with Xs), these find pairs of values that are between the period
        /// previous and curr. Because the model interally handles skipping and period data periods. 
        /// Some permutation of look is applied with multiple lookup types.
        /// </summary>
        LookupBounded,

        /// <summary>
        /// Matches a range defined between two values both generated off of the previous x value added to a variable.
        /// </summary>
        LookupMaxValueByRange,
        /// <summary>
        /// Matches a range defined between two values both generated off of the previous x value added to a variable.
        /// </summary>
        LookupMinValueByRange,
        /// <summary>
        /// Matches a range defined between two values both generated off of the previous x value added to a variable.
        /// Unlike lookup method (for ByRange) the area is allowed to swing positive and negative. LookupArea uses 
        /// abs(area slices) when necessary for integration.
        /// </summary>
        LookupAreaByRange,


        /// <summary>
        /// Fallback for an unrecognised mode.
        /// </summary>
        Unknown
    }

    /// <summary>
    /// GetYValue takes an index by ref, so callers can keep it between lookups to resume the search
    /// near the previous position.
    /// </summary>
    public interface IProcessedLookupTable
    {
        double GetYValue(double x, ref int index);
    }
}
