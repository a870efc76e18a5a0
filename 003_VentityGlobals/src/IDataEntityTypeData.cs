using System.Collections.Generic;

namespace VentityGlobals
{
    /// <summary>
    /// Entities of one data entity type keyed by IEntityKey. Dictionary keys are unique, so two
    /// rows with equal keys cannot both be stored.
    /// </summary>
    public interface IDataEntityTypeData
    {
        /// <summary>
        /// A dictionary of attribute names, with index based on the column number, not the symbol index.
        /// </summary>
        Dictionary<string, int> AttributeNames { get; set; }
        /// <summary>
        /// A dictionary of variable names, with index based on the column number, not the symbol index.
        /// </summary>
        Dictionary<string, int> VariableNames { get; set; }
        /// <summary>
        /// A dictionary of entities by their unique keys.
        /// </summary>
        Dictionary<IEntityKey, IDataEntity> DataEntities { get; set; }

        string Name { get; set; }
        int Index { get; set; }
    }
}
