/*
 * A cloneable wrapper around a list of optimization parameters.
 */
using System;
using System.Collections.Generic;
using SynoLio.Utils;
using static System.StringComparer;

namespace SynoLio.Results
{
    public interface IOptimizationParameters : ICloneable
    {
        IList<IOptimizationParameter> Items { get; }
    }
}
