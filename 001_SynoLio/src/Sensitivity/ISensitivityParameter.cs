/*
 * One sensitivity input: the entity type, entity id and variable it targets, and the distribution
 * its values come from.
 */
using System;
using SynoLio.Utils;
using SynoLio.Results;

namespace SynoLio.Sensitivity
{
    public interface ISensitivityParameter : ICloneable
    {
        string NormalizedEntityType { get; }
        string EntityType { get; set; }
        string EntityID { get; set; }
        string Variable { get; set; }
        ISensitivityDistribution Distribution { get; set; }
    }
}
