/*
 * One term of an optimization payoff: an entity variable that can be compared against a second
 * entity variable. Transform, timing and distribution settings shape the term, and an optional
 * weight scales it.
 */
using System;
using VentityGlobals.CommonModelStructure;

namespace VentityGlobals
{
    public interface IOptimizationPayoffItem : ICloneable
    {
        /// <summary>
        /// Contains a white-space-stripped, lower case version of EntityType  
        /// </summary>
        String NormalizedEntityType { get; }
        String EntityType { get; set; }
        String EntityKey { get; set; }
        String Variable { get; set; }
        /// <summary>
        /// The Compare fields name the second entity and variable, mirroring EntityType, EntityKey
        /// and Variable.
        /// </summary>
        String CompareEntityType { get; set; }
        String CompareEntityKey { get; set; }
        String CompareVariable { get; set; }
        PayoffTransform Transform { get; set; }
        PayoffTiming Timing { get; set; }
        PayoffDistribution Distribution { get; set; }
        double? Weight { get; set; }        
    }
}
