/*
 * Holds the data of one entity type: name-to-int maps for attributes, variables and table
 * functions, plus its entities keyed by EntityKey. The constructor creates all four collections
 * empty, while Name and Index start unset.
 */
using System.Collections.Generic;
using SynoLio.Model;

namespace SynoLio.ModelInput
{
    [System.Serializable]
    public class EntityTypeData : IEntityTypeData
    {
        public Dictionary<string, int> AttributeNames { get; set; }
        public Dictionary<string, int> VariableNames { get; set; }
        public Dictionary<string, int> TableFunctionNames { get; set; }
        public Dictionary<EntityKey, IFastInputEntity> Entities { get; set; }

        public EntityTypeData()
        {
            AttributeNames = new Dictionary<string, int>();
            VariableNames = new Dictionary<string, int>();
            TableFunctionNames = new Dictionary<string, int>();
            Entities = new Dictionary<EntityKey, IFastInputEntity>();
        }
        public string Name { get; set; }
        public int Index { get; set; }
    }
}
