using System;
using System.Collections.Generic;

namespace VentityGlobals
{
    /// <summary>
    /// The interface for un-typed entities that are loaded for input data
    /// </summary>
    public interface IEntityInputData
    {
        Double? Time { get; set; }
        DateTime? CalendarTime { get; set; }
        String Name { get; set; }
        UInt32 UId { get; set; }
        /// <summary>
        /// Field values stay as strings, keyed by an integer index.
        /// </summary>
        Dictionary<int, string> Fields { get; set; }
        string TypeName { get; set; }
    }
}
