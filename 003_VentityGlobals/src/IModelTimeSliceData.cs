/*
 * One time slice: its index and the entity type data it holds.
 */
using System.Collections.Generic;

namespace VentityGlobals
{
    public interface IModelTimeSliceData
    {
        int TimeIndex { get; set; }
        List<IEntityTypeData> TimeSliceData { get; set; }
    }
}
