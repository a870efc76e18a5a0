using System;
using System.Data;

namespace VentityGlobals
{
    /// <summary>
    /// The interface for un-typed entity type mappings that connect input data entities to entity types.
    /// </summary>
    public interface IEntityTypeMapping
    {
        /// <summary>
        /// This is the name of the input data entity to be mapped.
        /// </summary>
        String SourceEntityTypeName { get; set; }
        /// <summary>
        /// This is the name of the entity type to which the source entity type is being mapped.
        /// </summary>
        String DataEntityTypeName { get; set; }
        /// <summary>
        /// The DataTable holding the user defined mapping of each field in 'SourceEntityTypeName' to each key or 
        /// variable in the entity type referenced by 'DataEntityTypeName'. Additionally, the user can decide if 
        /// intepolation/aggregation from sub(or super)-annual data is required at export/display time (in Excel).
        /// </summary>
        DataTable MappingDataTable { get; set; }
    }
}
