/*
 * Input data for a run, indexed several ways: entity type data by type name, timeless entities by
 * type index then UID, and entity type data by relative and by calendar time. Sorted key arrays
 * for both time maps sit beside a last-searched index and a next date time.
 */
using System;
using System.Collections.Generic;

namespace SynoLio.Model
{
    public interface IModelInputData
    {
        string Guid { get; }
        Dictionary<string, IEntityTypeData> MapEntitiesByEntityTypeName { get; }
        Dictionary<int, Dictionary<uint, IFastInputEntity>> MapTimelessEntitiesByEntityTypeIndex { get; }
        Dictionary<double, Dictionary<string, IEntityTypeData>> MapEntitiesByTime { get; }
        Dictionary<DateTime, Dictionary<string, IEntityTypeData>> MapEntitiesByCalendarTime { get;  }
        double[] SortedKeysOfMapEntitiesByTime { get; set; }
        DateTime[] SortedKeysOfMapEntitiesByCalendarTime { get; set; }
        int LastSearchedIndex { get; set; }
        DateTime NextDateTime { get; set; }
        HashSet<string> SingularEntityTypes { get; set; }
        bool IsNotGuiData { get; set; }
    }
}
