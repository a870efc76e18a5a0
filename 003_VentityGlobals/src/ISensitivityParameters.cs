/*
 * Cloneable holder of an editable list of sensitivity parameters.
 */
using System;
using System.Collections.Generic;

namespace VentityGlobals
{
    public interface ISensitivityParameters : ICloneable
    {
        IList<ISensitivityParameter> Items { get; }
    }
}
