using System;
using System.Collections.Generic;
using VentityGlobals.CommonModelStructure;

namespace VentityGlobals
{
    /// <summary>
    /// One entity read from a data source. Each attribute and variable entry is a tuple whose first
    /// item is the symbol index, followed by two arrays. VariableInterpolatedValues keeps one array
    /// per interpolation type, so a Raw and a Straight series for the same symbol are stored
    /// separately.
    /// </summary>
    public interface IDataEntity
    {
        /// <summary>
        /// A Unique Id for the Entity.
        /// </summary>
        UInt32 EntityUID { get; set; }
        /// <summary>
        /// The Entity Type Name.
        /// </summary>
        string EntityTypeName { get; set; }
        /// <summary>
        /// The index of Entity Type.
        /// </summary>
        int EntityTypeIndex { get; set; }
        /// <summary>
        /// The data source for this entity.
        /// </summary>
        IModelDataSetFile DataSource { get; set; }
        /// <summary>
        /// Each entity type has it's own structure of key types and is identified by a list of key types and values.
        /// The first two keys are always 'Name' and 'UId'. Any can be defined following these two.
        /// </summary>
        IEntityKey EntityKey { get; set; }        
        /// <summary>
        /// A dictionary of attribute values, indexed by their symbol index
        /// </summary>
        List<Tuple<int, double[], int[]>> AttributeValues { get; set; }
        /// <summary>
        /// A dictionary of variable values, indexed by their symbol index
        /// </summary>
        List<Tuple<int, double[], double[]>> VariableValues { get; set; }
        /// <summary>
        /// A dictionary of interpolated variable values, indexed by their symbol index
        /// </summary>
        Dictionary<int, Dictionary<DataInterpolationType, double[]>> VariableInterpolatedValues { get; set; }
        /// <summary>
        /// A list of reported raw data times for this entity.
        /// </summary>
        List<int> RawDataTimes { get; set; }
    }
}
