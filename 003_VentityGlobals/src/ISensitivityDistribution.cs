/*
 * Cloneable distribution with a min–max range and parameter array; GetValue has an overload that
 * takes its own parameter array.
 */
using System;
using VentityGlobals.CommonModelStructure;

namespace VentityGlobals
{
    public interface ISensitivityDistribution : ICloneable
    {
        SensitivityDistributionType Type { get; }
        double Min { get; set; }
        double Max { get; set; }
        double[] Params { get; set; }

        double GetValue();
        double GetValue(double[] p);
    }
}
