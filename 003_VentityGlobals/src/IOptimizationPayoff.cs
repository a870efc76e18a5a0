using System;
using System.Collections.Generic;

namespace VentityGlobals
{
    /// <summary>
    /// Only the list is exposed. Combining the items into one payoff is left to implementations.
    /// </summary>
    public interface IOptimizationPayoff : ICloneable
    {
        /// <summary>
        /// The collection of payoff items to be combined to produce the resulting payoff for the optimization, a number
        /// that is to be *minimized* via a combination of payoff items. Use this collection to add and remove
        /// individual payoff items.
        /// </summary>
        IList<IOptimizationPayoffItem> Items { get; }
    }
}
