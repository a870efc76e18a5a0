using System;
using SynoLio.Entity;

namespace SynoLio.Variables
{
    // A processed dataset contains all data 'processed' to align the raw values
    // to the RTModel timeControl and data has been interpolated individually.

    public class ProcessedDataVariable
    {

        public RawData MyRawData { get; set; }

        public string EntityTypeName { get; set; }

        public string FullEntityName { get; set; }

        public string VariableName { get; set; }

        public TimeControl ModelTimeControl { get; set; }

        // data aligned to expand to fit RTModel
        public double[] AlignedRawData { get; set; }       // 'NaN's are allowed and flagged!

        // data aligned to expand to fit RTModel and interpolated
        public double[] AlignedInterpolatedData { get; set; }       // 'NaN's are replaced by computed values

        public double[] AlignedForwardData { get; set; }            // 'NaN's are replaced by carrying forward values

        public double[] AlignedBackwardData { get; set; }           // 'NaN's are replaced by carrying backward values

        public ProcessedDataVariable(string fullvariablename, TimeControl modelTimeControl, RawData rawData)
        {
            VariableName = fullvariablename;
            ModelTimeControl = modelTimeControl;
            MyRawData = rawData;
        }

        /// <summary>
        /// Each interpolation kind is computed once and cached. The RawData methods overwrite
        /// AlignedValues in place, so whichever kind runs first changes the input the later ones
        /// see.
        /// </summary>
        public double[] GetInterpolatedValues(string fullyQualifiedName, RawData rawData, DataInterpolationType interpolationType)
        {
            // Process the Raw Data (one time) based upon Time Interpolation Type
            // to represent the same number of values as the model time control
            switch (interpolationType)
            {
                            case DataInterpolationType.Backwards:
                {
                    if (AlignedBackwardData == null)
                    {
                        AlignedBackwardData = rawData.InterpolatedBack();
                    }
                    return AlignedBackwardData;
                }

            case DataInterpolationType.Forwards:
                {
                    if (AlignedForwardData == null)
                    {
                        AlignedForwardData = rawData.InterpolatedForward();
                    }
                    return AlignedForwardData;
                }

            case DataInterpolationType.Straight:
                {
                    if (AlignedInterpolatedData == null)
                    {
                        AlignedInterpolatedData = rawData.InterpolatedStraightLine();
                    }
                    return AlignedInterpolatedData;
                }

            // default for singletons which have no interpolation setting, so use raw
            case DataInterpolationType.Raw:
                {
                    if (AlignedRawData == null)
                    {
                        AlignedRawData = rawData.InterpolatedRaw();
                    }
                    return AlignedRawData;
                }
            default:
                // Unknown interpolation types return null, not an empty array.
                return null;
            }
        }
    }
}
