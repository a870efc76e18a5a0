using System;
using System.Collections.Generic;

namespace VentityGlobals
{
    /// <summary>
    /// The same entities are indexed three ways: by type name, by numeric Time and by CalendarTime.
    /// The sorted key arrays must be rebuilt whenever the time maps change. Otherwise the arrays,
    /// LastSearchedIndex and NextDateTime refer to stale positions.
    /// </summary>
    public interface IModelInputData
    {
        string Guid { get; }
        /// <summary>
        /// A dictionary of Entities by Entity Type Name.
        /// </summary>
        Dictionary<string, IEntityTypeData> MapEntitiesByEntityTypeName { get; }
        /// <summary>
        /// A dictionary of Entities by Entity Type Name, indexed by Time.
        /// </summary>
        Dictionary<double, Dictionary<string, IEntityTypeData>> MapEntitiesByTime { get; }
        /// <summary>
        /// A dictionary of Entities by Entity Type Name, indexed by DateTime.
        /// </summary>
        Dictionary<DateTime, Dictionary<string, IEntityTypeData>> MapEntitiesByCalendarTime { get; }
        /// <summary>
        /// A sorted list of keys of the MapEntitiesByTime dictionary
        /// </summary>
        double[] SortedKeysOfMapEntitiesByTime { get; set; }
        /// <summary>
        /// A sorted list of keys of the MapEntitiesByCalendarTime dictionary
        /// </summary>
        DateTime[] SortedKeysOfMapEntitiesByCalendarTime { get; set; }
        /// <summary>
        /// Track the last searched array list index to more expediently find the next
        /// </summary>
        Int32 LastSearchedIndex { get; set; }
        /// <summary>
        /// Track the next DateTime getting from searching the list
        /// </summary>
        DateTime NextDateTime { get; set; }
        /// <summary>
        /// Remember which EntityTypes have only one entity
        /// </summary>
        HashSet<string> SingularEntityTypes { get; set; }
        /// <summary>
        /// This is GUI data and NOT to be used for cumulative model run data output in tidy big data format.
        /// </summary>
        Boolean IsNotGuiData { get; set; }
    }
}
