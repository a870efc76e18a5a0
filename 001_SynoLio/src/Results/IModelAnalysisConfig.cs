/*
 * Base analysis configuration: cloneable, with a Guid, a name and a version.
 */
using System;

namespace SynoLio.Results
{
    public interface IModelAnalysisConfig : ICloneable
    {
        string Guid { get; set; }
        string Name { get; set; }
        int Version { get; set; }
    }
}
