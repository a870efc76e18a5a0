using System;
using System.Collections.Generic;

namespace VentityGlobals
{
    /// <summary>
    /// The interface for un-typed entities that are loaded for input data
    /// </summary>
    public interface IEntityTypeInputData
    {
        /// <summary>
        /// Pairs each field name with an integer index.
        /// </summary>
        Dictionary<String, Int32> FieldNames { get; set; }
        Dictionary<IEntityKey, IEntityInputData> Entities { get; set; } 
    }
}
