using System;
using SynoLio.Attributes;
using SynoLio.Context;
using SynoLio.Model;
using SynoLio.Utils;
using SynoLio.Entity;
using static System.StringComparer;

namespace SynoLio.Variables
{
    // these enums are defined for use in the user interface. Each value carries a label
    // that is shown on the buttons.

    public enum DataInterpolationType
    {
        /// <summary>
        /// The label on each member is the text shown on its user-interface button.
        /// </summary>
        [DataInterpolationTypeFields(InterpolationTypeLabel = "Raw Data")]
        Raw,
        [DataInterpolationTypeFields(InterpolationTypeLabel = "Straight")]
        Straight,
        [DataInterpolationTypeFields(InterpolationTypeLabel = "Hold Backward")]
        Backwards,
        [DataInterpolationTypeFields(InterpolationTypeLabel = "Look Forward")]
        Forwards

    }
}
