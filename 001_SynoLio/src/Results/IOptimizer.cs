/*
 * Optimizer settings: a read-only name, iteration and pass limits, fractional, absolute and
 * multiplier tolerances, an absolute scale and a same-seed flag.
 */
using System;
using SynoLio.Utils;
using static System.StringComparer;


namespace SynoLio.Results
{
    public interface IOptimizer : ICloneable
    {
        string Name { get; }
        int MaxIterations { get; set; }
        int PassLimit { get; set; }
        double FractionalTolerance { get; set; }
        double ToleranceMultiplier { get; set; }
        double AbsoluteTolerance { get; set; }
        double ScaleAbsolute { get; set; }
        bool SameSeed { get; set; }
    }
}
