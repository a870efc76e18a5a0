using System;
using System.Collections.Generic;
using VentityGlobals.CommonModelStructure;

namespace VentityGlobals
{
    /// <summary>
    /// Single-value counterpart of IDataEntity: each attribute and variable holds one number per
    /// symbol index, not an array. Time serves regular slices and CalendarTime irregular ones.
    /// Table functions are kept as processed lookup tables rather than as raw values.
    /// </summary>
    public interface IFastInputEntity
    {
        /// <summary>
        /// A Unique Id for the Entity.
        /// </summary>
        uint EntityUID { get; set; }
        /// <summary>
        /// The 'Date and Time' Key for this entity for input data with irregular time slices
        /// </summary>
        DateTime? CalendarTime { get; set; }
        /// <summary>
        /// The 'Time' Key for this entity for input data with regular time slices
        /// </summary>
        double? Time { get; set; }
        /// <summary>
        /// The Entity Type Name.
        /// </summary>
        string EntityTypeName { get; set; }
        /// <summary>
        /// The index of Entity Type.
        /// </summary>
        int EntityTypeIndex { get; set; }
        /// <summary>
        /// Each entity type has it's own structure of key types and is identified by a list of key types and values.
        /// The first two keys are always 'Name' and 'UId'. Any can be defined following these two.
        /// </summary>
        IEntityKey EntityKey { get; set; }
        /// <summary>
        /// A dictionary of attribute values, indexed by their symbol index
        /// </summary>
        List<Tuple<int, int>> AttributeValues { get; set; }
        /// <summary>
        /// A dictionary of variable values, indexed by their symbol index
        /// </summary>
        List<Tuple<int, double>> VariableValues { get; set; }
        /// <summary>
        /// A dictionary of interpolated variable values, indexed by their symbol index
        /// </summary>
        List<Tuple<int, IProcessedLookupTable>> TableFunctionValues { get; set; }
    }
}
