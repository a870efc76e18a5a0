/*
 * Cloneable base for analysis configurations, identified by guid, name and version.
 */
using System;

namespace VentityGlobals
{
    public interface IModelAnalysisConfig : ICloneable
    {
        string Guid { get; set; }
        string Name { get; set; }
        int Version { get; set; }
    }
}
