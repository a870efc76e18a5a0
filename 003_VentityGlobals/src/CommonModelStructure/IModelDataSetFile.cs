/*
 * A data node for one file; it re-declares IsActive with a setter and adds a file mapping.
 */
using System;

namespace VentityGlobals.CommonModelStructure
{
    public interface IModelDataSetFile : IModelDataNode, ICloneable
    {
        string DisplayName { get; }

        new bool IsActive { get; set; }

        IModelDataFileMapping Mapping { get; set; }
    }
}
