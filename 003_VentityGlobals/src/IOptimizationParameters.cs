using System;
using System.Collections.Generic;

namespace VentityGlobals
{
    /// <summary>
    /// Items has only a getter. Callers change the list's contents rather than replace the list.
    /// </summary>
    public interface IOptimizationParameters : ICloneable
    {
        /// <summary>
        /// The collection of optimization parameters to be searched for. Use this collection to add and remove
        /// optimization parameters.
        /// </summary>
        IList<IOptimizationParameter> Items { get; }
    }
}
