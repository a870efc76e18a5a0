/*
 * Cloneable base for data nodes: a name, unique identifier and active flag.
 */
using System;

namespace VentityGlobals.CommonModelStructure
{
    public interface IModelDataNode : ICloneable
    {
        string Name { get; }

        string UniqueID { get; }

        bool IsActive { get; }
    }
}
