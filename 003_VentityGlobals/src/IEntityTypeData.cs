using System;
using System.Collections.Generic;
using VentityGlobals.CommonModelStructure;
namespace VentityGlobals
{
    /// <summary>
    /// Like IDataEntityTypeData, but holds IFastInputEntity values and adds table function names.
    /// The name maps give column numbers, which differ from the symbol indexes used in entity value
    /// lists.
    /// </summary>
    public interface IEntityTypeData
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
        /// A dictionary of table function names, with index based on the column number, not the symbol index.
        /// </summary>
        Dictionary<string, int> TableFunctionNames { get; set; }
        /// <summary>
        /// A dictionary of entities by their unique keys.
        /// </summary>
        Dictionary<IEntityKey, IFastInputEntity> Entities { get; set; }

        string Name { get; set; }
        int Index { get; set; }
    }
}
