using System;
using System.Collections.Generic;
using MathNet.Numerics;
using SynoLio.Model;
using MathNet.Numerics.Interpolation;
using System.Linq;

namespace SynoLio.Variables
{
    /// <summary>
    /// One raw series with either relative or calendar times. Align first, then pick one fill
    /// method, which rewrites AlignedValues in place.
    /// </summary>
    public class RawData
    {
        public DateTime[] RawCalendarTimeArray;

        public double[] RawRelativeTimeArray;
        public DateTime[] AlignedCalendarTimeArray { get; set; }

        public double[] AlignedRelativeTimeArray { get; set; }

        public double[] RawValues;

        public double[] AlignedValues { get; set; }

        public int[] RawDataTimes;

        private double[] _rawTimeArray;

        public RawData(DateTime[] rawCalendarTimeArray, double[] rawRelativeTimeArray, double[] rawValues)
        {
            RawCalendarTimeArray = rawCalendarTimeArray;
            RawRelativeTimeArray = rawRelativeTimeArray;
            RawValues = rawValues;
        }

        /// <summary>
        /// Aligned values as they are, including the NaN gaps.
        /// </summary>
        public double[] InterpolatedRaw()
        {
            return AlignedValues;
        }

        public double[] InterpolatedStraightLine()
        {
            // set min/max to Max Checked double
            // fill table with NaN on INITIAL VALUE for values before first valid value, but add data prior
            // fill table with NaN on LAST   VALUE or values AFTER   last  valid value, but add data after
            // data is completely aligned with rowdates table prior to completion of this function
            // but does NOT have initial and/or final data copied into non-available regions

            // NOTE THAT WE NEED ONLY INTERPOLATE ON DISTANCES BETWEEN VALID RAW DATA POINTS!!!!!

            // SplinInterpolation scheme makes use of actual relative time values,
            // so will interpolate to sub-interval level on result and 
            // we can put in smaller timeStep values to get sub-step level values
            // such as timeStep changes (down to 20msec from 500msec)
            // we also have access to time values within a time interval (at 20msec rates).

            // because of RTModel first pass approach to test only UTC Calendar Times
            // to the nearest MilliSecond, values such as '01/01/2000 12:30' and '01/01/2000 12:30:00.00'
            // TEST AS EQUIVALENT and result in row insertion... but we have to wait until AFTER the sort
            // to get the duplicate row removed.

            // to get values back out of a spline, we need nothing but time points, as we DID Spline
            // on time values in the first place!!!  so save the times from both calendar and relative
            // to the actual data, and shove them into the interpolator functions

            // if we are given dateTimes, convert them into double

            // initialize data to null for testing after preparing data
            double[] xTimeValues = null;

            // Relative times are used when aligned; otherwise dates become OLE Automation doubles
            // so both axes are numbers.
            if (AlignedRelativeTimeArray != null)
            {
                _rawTimeArray = RawRelativeTimeArray;
                // interpolate into result array; we can always test the result array
                // against 'Double.IsNaN()' to indicate data was not valid at supplied
                // time value... only happens at borders, never in middle
                xTimeValues = MakeSplineInterpolation(AlignedRelativeTimeArray);
            }
            else
            {
                if (AlignedCalendarTimeArray != null)
                {
                    // convert DateTime to double NOW, so spline
                    // will work with proper arrays
                    if (_rawTimeArray == null)
                    {
                        _rawTimeArray = new double[RawCalendarTimeArray.Length];
                    }

                    var alignedCalendarLocal = new List<double>();
                    foreach (var date in AlignedCalendarTimeArray)
                    {
                        alignedCalendarLocal.Add(date.ToOADate());
                    }
                    for (int i = 0; i < RawCalendarTimeArray.Length; i++)
                    {
                        _rawTimeArray[i] = RawCalendarTimeArray[i].ToOADate();
                    }

                    xTimeValues = MakeSplineInterpolation(alignedCalendarLocal.ToArray());
                }
            }
            return xTimeValues;
        }

        /// <summary>
        /// Fits a linear interpolant to the non-NaN raw points and fills only NaN slots. Before the
        /// first valid time it uses the first value, after the last valid time the last value.
        /// </summary>
        private double[] MakeSplineInterpolation(double[] timePoints)
        {
            var nonNaNYValues = new List<double>();
            var nonNaNXValues = new List<double>();
            var validData = false;
            var firstValidValue = double.NaN;
            var firstIndex = 0;
            var lastValidValue = double.NaN;
            var lastIndex = 0;

            //  we cannot have spline interpolation only on the data! so we MUST segment the data
            // into segments which have full good data
            // The raw points need not be in time order, so the first and last valid points are the
            // earliest and the latest by time.
            for (int i = 0; i < RawValues.Length; i++)
            {
                if (!Double.IsNaN(RawValues[i]))
                {
                    if (!validData || _rawTimeArray[i] < _rawTimeArray[firstIndex])
                    {
                        firstValidValue = RawValues[i];
                        firstIndex = i;
                    }

                    nonNaNYValues.Add(RawValues[i]);
                    nonNaNXValues.Add(_rawTimeArray[i]);
                    if (!validData || _rawTimeArray[i] >= _rawTimeArray[lastIndex])
                    {
                        lastValidValue = RawValues[i];
                        lastIndex = i;
                    }
                    validData = true;
                }
            }

            // With fewer than two valid points no line can be fitted, so gaps become 0.
            if (nonNaNXValues.Count < 2)
            {
                return ReplaceNanToZero(InterpolatedRaw());
            }

            var si = Interpolate.Linear(nonNaNXValues, nonNaNYValues);

            int timeStamCountOtherDirection = AlignedValues.Length;
            if (timePoints.Length < timeStamCountOtherDirection)
            {
                timeStamCountOtherDirection = timePoints.Length;
            }

            for (int i = 0; i < timeStamCountOtherDirection; i++)
            {
                // Equals(NaN) is true for NaN, unlike "==", so this finds gaps.
                if (AlignedValues[i].Equals(Double.NaN))
                {
                    if (timePoints[i] <= _rawTimeArray[firstIndex])
                    {
                        AlignedValues[i] = firstValidValue;
                    }
                    else if (timePoints[i] >= _rawTimeArray[lastIndex])
                    {
                        AlignedValues[i] = lastValidValue;
                    }
                    else
                    {
                        AlignedValues[i] = si.Interpolate(timePoints[i]);
                    }
                }
            }
            return AlignedValues;
        }

        /// <summary>
        /// Carries each value forward in time. Leading gaps take the first valid value, and an
        /// all-NaN series becomes zeros.
        /// </summary>
        public double[] InterpolatedBack()
        {
            double lastvalue = 0.0;
            for (int i = 0; i < AlignedValues.Length; i++)
            {
                if (!AlignedValues[i].Equals(Double.NaN))
                {
                    lastvalue = AlignedValues[i];
                    break;
                }
            }
            for (int i = 0; i < AlignedValues.Length; i++)
            {
                if (!AlignedValues[i].Equals(Double.NaN))
                {
                    lastvalue = AlignedValues[i];
                }
                AlignedValues[i] = lastvalue;
            }
            return AlignedValues;
        }

        /// <summary>
        /// Carries each value backward in time. Trailing gaps take the last valid value.
        /// </summary>
        public double[] InterpolatedForward()
        {
            double lastvalue = 0.0;
            for (int i = AlignedValues.Length - 1; i > -1; i--)
            {
                if (!AlignedValues[i].Equals(Double.NaN))
                {
                    lastvalue = AlignedValues[i];
                    break;
                }
            }
            for (int i = AlignedValues.Length - 1; i > -1; i--)
            {
                if (!AlignedValues[i].Equals(Double.NaN))
                {
                    lastvalue = AlignedValues[i];
                }
                AlignedValues[i] = lastvalue;
            }
            return AlignedValues;
        }

        private static double[] ReplaceNanToZero(double[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                if (Double.IsNaN(array[i]))
                {
                    array[i] = 0;
                }
            }

            return array;
        }

        /// <summary>
        /// Puts each raw value into the first time slice at or after its time, one raw value per
        /// slice. Slices with no raw value stay NaN. The output has NumberOfTimeSlices + 1 slots.
        /// </summary>
        public void AlignRawDataToModelTime(TimeControl timeControl)
        {
            if (timeControl.IsRelativeTime)
            {
                int rawTimeCount = RawRelativeTimeArray.Length;

                double startTime = timeControl.RelativeStartTime;
                double timestepsize = timeControl.RelativeTimeStep;

                // tables have 1 extra followed by 1 more for 'largest possible value'
                // (for looking up values better than last base time value, always not found)
                double[] rtTimeArray = new double[rawTimeCount + 1]; // Add a fake last time stamp of Max Value
                double[] rtRawDataValues = new double[rawTimeCount + 1]; // Add a last element with no data
                RawRelativeTimeArray.CopyTo(rtTimeArray, 0);
                RawValues.CopyTo(rtRawDataValues, 0);
                // The MaxValue sentinel ends the scans without an index check; its NaN value is
                // never placed.
                rtTimeArray[rawTimeCount] = double.MaxValue;
                rtRawDataValues[rawTimeCount] = double.NaN;
                // Sorting by time keeps each value paired with its timestamp.
                System.Array.Sort(rtTimeArray, rtRawDataValues);

                int arrayLength = timeControl.NumberOfTimeSlices;

                double[] alignedData = new double[arrayLength + 1];
                double[] localRowDates = timeControl.TimeStamps;

                var rawDataTimesList = new List<int>();

                // find the first element which will match the query (not before the StartTime)
                int rawRelativeTimeArrayIndex = 0;
                for (var queryTime = timeControl.RelativeStartTime;
                     rtTimeArray[rawRelativeTimeArrayIndex] < queryTime;
                     rawRelativeTimeArrayIndex++)
                { /* continue raw index */  }

                // load up values at each relativetime slice
                double timeStampCandidate = startTime;
                for(int i=0;i <= arrayLength; i++)
                {
                    // The candidate is a running sum of the step, which can fall just below a raw
                    // time that lies on the slice, so a millionth of a step is allowed for.
                    if (rtTimeArray[rawRelativeTimeArrayIndex] <= timeStampCandidate + timestepsize * 0.000001)
                    {
                        // Only one raw value is taken per slice. If several raw values fall in one
                        // step, later ones spill into following slices.
                        alignedData[i] = rtRawDataValues[rawRelativeTimeArrayIndex++];
                        rawDataTimesList.Add(i);
                    }
                    else
                    {
                        alignedData[i] = double.NaN;
                    }
                    timeStampCandidate += timestepsize;
                }

                AlignedRelativeTimeArray = localRowDates;
                AlignedValues = alignedData;
                RawDataTimes = rawDataTimesList.ToArray();
            }
            else
            {
                int rawTimeCount = RawCalendarTimeArray.Length;
                DateTime[] rowDates = new DateTime[rawTimeCount + 1];
                double[] rawDataValues = new double[rawTimeCount + 1];
                RawCalendarTimeArray.CopyTo(rowDates, 0);
                RawValues.CopyTo(rawDataValues, 0);
                rowDates[rawTimeCount] = DateTime.MaxValue;
                rawDataValues[rawTimeCount] = Double.NaN;
                System.Array.Sort(rowDates, rawDataValues);

                DateTime[] localRowDates = timeControl.TimeSliceDates;
                int arrayLength = timeControl.NumberOfTimeSlices;
                double[] alignedData = new double[arrayLength + 1];

                var rawDataTimesList = new List<int>();

                // find the first element which will match the query (not before the StartTime)
                int rawRowdateIndex = 0;
                // Skips raw points earlier than the first slice date; they are dropped.
                for (DateTime rowdate = localRowDates[0]; rowDates[rawRowdateIndex] < rowdate; rawRowdateIndex++)
                {
                }

                for (int i = 0; i <= arrayLength; i++)
                {
                    DateTime localrowdate = localRowDates[i];
                    if (rowDates[rawRowdateIndex] <= localrowdate)
                    {
                        alignedData[i] = rawDataValues[rawRowdateIndex++];
                        rawDataTimesList.Add(i);
                    }
                    else
                    {
                        alignedData[i] = Double.NaN;
                    }
                }

                AlignedCalendarTimeArray = localRowDates;
                AlignedValues = alignedData;
                RawDataTimes = rawDataTimesList.ToArray();
            }
        }

        public double[] GetInterpolatedValues(DataInterpolationType interpolationType, TimeControl timeControl)
        {
            double[] interpolatedValues = null;


            // Aligning again resets AlignedValues, so each call starts from unfilled data.
            AlignRawDataToModelTime(timeControl);

            switch (interpolationType)
            {
                case DataInterpolationType.Backwards:
                    interpolatedValues = InterpolatedBack();
                    break;

                case DataInterpolationType.Forwards:
                    interpolatedValues = InterpolatedForward();
                    break;

                case DataInterpolationType.Straight:
                    interpolatedValues = InterpolatedStraightLine();
                    break;

                // default for singletons which have no interpolation setting, so use raw
                case DataInterpolationType.Raw:
                    interpolatedValues = InterpolatedRaw();
                    break;
            }
            return interpolatedValues;
        }
    }
}
