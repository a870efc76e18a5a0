using System.Collections.Generic;

namespace VentityGlobals
{
    /// <summary>
    /// Time-series types and types without a time dimension are kept apart, so readers must check
    /// both.
    /// </summary>
    public interface IModelTimeAlignedInputData
    {
        /// <summary>
        /// The time sliced data where each element is an aggregated time slice of all the individual data that goes
        /// into that slice.
        /// </summary>
        List<IModelTimeSliceData> AlignedData { get; set; }
        /// <summary>
        /// The singelton data for non-time-series data entity types.
        /// </summary>
        IModelTimeSliceData SingletonData { get; set; }
    }
}
