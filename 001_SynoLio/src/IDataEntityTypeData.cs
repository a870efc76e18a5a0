/*
 * Per-type data: attribute and variable name-to-index maps with reverse index-to-name lookups,
 * entities keyed by EntityKey, and derived data variables as an int to int-list map.
 */
using System;
using System.Collections.Generic;

namespace SynoLio
{
    public interface IDataEntityTypeData
    {
        Dictionary<string, int> AttributeNames { get; set; }
        Dictionary<string, int> VariableNames { get; set; }
        Dictionary<EntityKey, IDataEntity> DataEntities { get; set; }
        Dictionary<int,string> VariableNameLookup { get; set; }
        Dictionary<int, string> AttributeNameLookup { get; set; }
        Dictionary<int, List<int>> DerivedDataVariables { get; set; }
        string Name { get; set; }
        int Index { get; set; }
    }
}
