using SynoLio.Variables;

namespace VentityGlobals
{
    public enum DataInterpolationType
    {
        /// <summary>
        /// Display labels differ from member names here; for example, Backwards shows as "Hold
        /// Backward" and Forwards shows as "Look Forward".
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
