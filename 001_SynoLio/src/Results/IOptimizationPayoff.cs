/*
 * A cloneable wrapper around a list of payoff items.
 */
using System;
using System.Collections.Generic;
using SynoLio.Utils;
using static System.StringComparer;

namespace SynoLio.Results
{
    public interface IOptimizationPayoff : ICloneable
    {
        IList<IOptimizationPayoffItem> Items { get; }
    }
}
