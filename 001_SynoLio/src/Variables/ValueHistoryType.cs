using System;
using SynoLio.Entity;

namespace SynoLio.Variables
{
    /// <summary>
    /// ValueHistoryType enum defines the predefined types of history to maintain.
    /// <list type="ordered">
    /// <item><term>Constant</term><description>Do not maintain a history - reset history array occurs </description></item>
    /// <item><term>Interval</term><description>Value maintained at given interval</description></item>
    /// <item><term>Range</term><description>Value maintained in given range</description></item>
    /// <item><term>Final</term><description>Only keep the value at Final point</description></item>
    /// <item><term>None</term><description>Keep all values recorded</description></item>
    /// </list>
    /// </summary>
    public enum ValueHistoryType
    {
        /// <summary>
        /// Data and Collected are listed in the enum but not in the summary above, which describes
        /// only the other five.
        /// </summary>
        Constant,
        Interval,
        Range,
        Final,
        Data,
        /// <summary>
        /// None keeps every recorded value, despite the name.
        /// </summary>
        None,
        Collected
    }

}
