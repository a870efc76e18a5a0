using System;
using System.Collections.Generic;

namespace SynoLio.DataLoaders
{
    /// <summary>
    /// The data entities of one entity type, with the type's name and index maps.
    /// </summary>
    [Serializable]
    public class DataEntityTypeData : IDataEntityTypeData
    {
        public Dictionary<string, int> AttributeNames { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, int> VariableNames { get; set; } = new Dictionary<string, int>();
        public Dictionary<EntityKey, IDataEntity> DataEntities { get; set; } = new Dictionary<EntityKey, IDataEntity>();
        public Dictionary<int, string> VariableNameLookup { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> AttributeNameLookup { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, List<int>> DerivedDataVariables { get; set; } = new Dictionary<int, List<int>>();
        public string Name { get; set; }
        public int Index { get; set; }
    }
}
