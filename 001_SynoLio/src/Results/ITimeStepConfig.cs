using System;
using SynoLio.Utils;

namespace SynoLio.Results
{
    /// <summary>
    /// Limits and step of the saved time range; the calendar bounds are the calendar-time form of
    /// the same range.
    /// </summary>
    public interface ITimeStepConfig : ICloneable
    {
        /// <summary>
        /// Delta X Value
        /// </summary>
        double TimeStep { get; set; }

        /// <summary>
        /// Start of X values to save
        /// </summary>
        double InitialTime { get; set; }

        /// <summary>
        /// End of X values to save
        /// </summary>
        double FinalTime { get; set; }

        DateTime InitialCalendarTime { get; set; }
        DateTime FinalCalendarTime { get; set; }
    }
}
