/*
 * A named, uniquely identified, cloneable node with an active flag.
 */
using System;

namespace SynoLio
{
    public interface IModelDataNode : ICloneable
    {
        string Name { get; }
        string UniqueID { get; }
        bool IsActive { get; }
    }

    public interface IModelDataSetFile : IModelDataNode, ICloneable
    {
        string DisplayName { get; }
        /// <summary>
        /// Hides the base read-only IsActive with a get/set version.
        /// </summary>
        new bool IsActive { get; set; }
        IModelDataFileMapping Mapping { get; set; }
    }
}
