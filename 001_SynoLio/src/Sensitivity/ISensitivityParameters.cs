/*
 * A cloneable wrapper around a list of sensitivity parameters.
 */
using System;
using System.Collections.Generic;
using SynoLio.Utils;

namespace SynoLio.Sensitivity
{
    public interface ISensitivityParameters : ICloneable
    {
        IList<ISensitivityParameter> Items { get; }
    }
}
