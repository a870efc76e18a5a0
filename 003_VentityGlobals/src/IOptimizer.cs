/*
 * Cloneable optimizer settings. The iteration cap and both tolerances are settable, while name,
 * pass limit, tolerance multiplier and absolute scale are read-only.
 */
using System;

namespace VentityGlobals
{
    public interface IOptimizer : ICloneable
    {
        string Name { get; }
        int MaxIterations { get; set; }
        int PassLimit { get; }
        double FractionalTolerance { get; set; }
        double ToleranceMultiplier { get; }
        double AbsoluteTolerance { get; set; }
        double ScaleAbsolute { get; }
    }
}
