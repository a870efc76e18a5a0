using System;

namespace VentityGlobals
{
    public interface ISensitivityParameter : ICloneable
    {
        /// <summary>
        /// Contains a white-space-stripped, lower case version of EntityType  
        /// </summary>
        string NormalizedEntityType { get; }
        string EntityType { get; set; }
        string EntityID { get; set; }
        string Variable { get; set; }
        /// <summary>
        /// Each parameter has its own distribution object, with its own Min, Max and Params.
        /// </summary>
        ISensitivityDistribution Distribution { get; set; }
    }
}
