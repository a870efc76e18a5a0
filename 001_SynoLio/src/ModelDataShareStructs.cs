using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using SynoLio.Utils;
using SynoLio.Variables;
using SynoLio.Model;
using static SynoLio.ModelInput.InputColumnNames;

namespace SynoLio
{
    public interface IEntityInputData
    {
        /// <summary>
        /// Time and CalendarTime are both nullable; an entry with neither set carries no time.
        /// </summary>
        double? Time { get; set; }
        DateTime? CalendarTime { get; set; }
        string Name { get; set; }
        uint UId { get; set; }
        
        /// <summary>
        /// dictionary mapping attribute or variable index (depending on mapping file) to a value
        /// </summary>
        Dictionary<int, string> Fields { get; set; }
        string TypeName { get; set; }
    }

    public interface IEntityTypeData
    {
        Dictionary<string, int> AttributeNames { get; set; }
        Dictionary<string, int> VariableNames { get; set; }
        Dictionary<string, int> TableFunctionNames { get; set; }
        /// <summary>
        /// Entities keyed by EntityKey, so a key can appear only once per entity type.
        /// </summary>
        Dictionary<EntityKey, IFastInputEntity> Entities { get; set; }
        string Name { get; set; }
        int Index { get; set; }
    }

    /// <summary>
    /// Input entity holding already-parsed values, each paired with its attribute, variable or
    /// table index.
    /// </summary>
    public interface IFastInputEntity
    {
        uint EntityUID { get; set; }
        DateTime? CalendarTime { get; set; }
        double? Time { get; set; }
        string EntityTypeName { get; set; }
        int EntityTypeIndex { get; set; }
        EntityKey EntityKey { get; set; }
        /// <summary>
        /// Marks whether this input entity has been consumed; the lowercase name is part of the
        /// contract.
        /// </summary>
        bool used { get; set; }
        /// <summary>
        /// Attribute values here are ints, while variable values are doubles.
        /// </summary>
        List<Tuple<int, int>> AttributeValues { get; set; }
        List<Tuple<int, double>> VariableValues { get; set; }
        List<Tuple<int, IProcessedLookupTable>> TableFunctionValues { get; set; }
    }

    public interface IEntityTypeInputData
    {
        /// <summary>
        /// A list of fields (variables and attributes).
        /// </summary>
        Dictionary<string, int> FieldNames { get; set; }

        /// <summary>
        /// Entities stored in a dictionary keyed by entity key.
        /// </summary>
        Dictionary<EntityKey, IEntityInputData> Entities { get; set; }
    }

    public interface IModelTimeSeriesData
    {
        string Guid { get; }

        /// <summary>
        /// This keys a Dictionary to DataEntityTypes by name, DataEntity types contain a list of all DataEntities that are 
        /// defined in this run configuration. The DataEntityType supplies common lookup tables and reversed lookup tables
        /// that are used when converting from lookup table functions to runtime values..
        /// </summary>
        Dictionary<string, IDataEntityTypeData> MapDataEntitiesByEntityTypeName { get; }
    }

    /// <summary>
    /// All entity-type data for the time step at TimeIndex.
    /// </summary>
    public interface IModelTimeSliceData
    {
        int TimeIndex { get; set; }
        List<IEntityTypeData> TimeSliceData { get; set; }
    }

}
