/*
 * One search variable for the optimizer: an entity variable with optional bounds, a starting
 * value, and a tolerance whose kind ToleranceType selects.
 */
using System;
using VentityGlobals.CommonModelStructure;

namespace VentityGlobals
{
    public interface IOptimizationParameter : ICloneable
    {        
        /// <summary>
        /// Contains a white-space-stripped, lower case version of EntityType  
        /// </summary>
        string NormalizedEntityType { get; }
        string EntityType { get; set; }
        string EntityID { get; set; }
        string Variable { get; set; }
        /// <summary>
        /// Nullable, so each of these four settings can be left unset.
        /// </summary>
        double? Min { get; set; }
        double? Max { get; set; }
        double? Initial { get; set; }
        double? Tolerance { get; set; }
        ToleranceType ToleranceType { get; set; }
    }
}
