/*
 * Builds a piecewise-linear table from paired x and y arrays and answers point, step, slope,
 * inverse, area and extreme-value queries on it. For each row, the constructor precomputes the
 * point, the line y = Intersect + Slope * x of the segment starting there, and that segment's
 * trapezoid area. It also pads the table with a sentinel row below the first x and another above
 * the last. Point lookups walk a caller-held index down and up from where it last stopped, so
 * rising query sequences take few steps. Range queries rescan from the first row.
 */
using System;
using SynoLio.Entity;
using SynoLio.Model;

namespace SynoLio.Variables
{
    [Serializable()]
    public class ProcessedLookupTable: IProcessedLookupTable
    {
        /// <summary>
        /// Row 0 holds double.MinValue and the last row double.MaxValue; the rows between hold the
        /// input points in order.
        /// </summary>
        public double[] XValues;
        public double[] YValues;
        /// <summary>
        /// A row's Slope and Intersect describe the segment from its point to the next. The
        /// sentinels and the last real row have slope 0 and an intercept at the nearest end y, so
        /// lines evaluated there stay flat.
        /// </summary>
        public double[] Slope;
        public double[] Intersect;
        /// <summary>
        /// Trapezoid area of each row's segment. Area sums them over the real range, and
        /// MaximumValue and MinimumValue are the extremes of the input y values.
        /// </summary>
        public double[] SegmentArea;
        public double LowestX;
        public double HighestX;
        public double MaximumValue;
        public double MinimumValue;
        public double Area;
        /// <summary>
        /// Point count plus two; at least 4, because inputs with fewer than two points are padded
        /// to two.
        /// </summary>
        public int Tablesize;

        public ProcessedLookupTable(double[] xValues, double[] yValues)
        {
            // Only as many points as the shorter array holds are used; extra x or y values are
            // ignored.
            int initialLength = xValues.Length;
            if (initialLength > yValues.Length) initialLength = yValues.Length;

            // An empty input becomes two points at x = 0 with NaN y, giving the rest of the
            // constructor the two points it needs.
            if (initialLength == 0)
            {
                xValues = new double[2];
                xValues[0] = 0.0;
                xValues[1] = 0.0;
                yValues = new double[2];
                yValues[0] = Double.NaN;
                yValues[1] = Double.NaN;
                initialLength = 2;
            }
            else
            if (initialLength == 1)
            {
                double xValue = xValues[0];
                double yValue = yValues[0];
                xValues = new double[2];
                xValues[0] = xValue;
                xValues[1] = xValue + 1.0;
                yValues = new double[2];
                yValues[0] = yValue;
                yValues[1] = yValue;
                initialLength = 2;
            }

            LowestX = xValues[0];
            HighestX = xValues[initialLength - 1];
            Area = 0.0;
            MaximumValue = yValues[0];
            MinimumValue = yValues[0];
            int index = 0;

            // Worked example used below: x {0, 10, 20} and y {0, 5, 8} give five rows. They are
            // the low sentinel; (0, 0) with slope 0.5, intercept 0 and area 25; (10, 5) with slope
            // 0.3, intercept 2 and area 65; (20, 8) flat; and the high sentinel. Area is 90.
            XValues = new double[initialLength + 2];
            YValues = new double[initialLength + 2];
            Slope = new double[initialLength + 2];
            Intersect = new double[initialLength + 2];
            SegmentArea = new double[initialLength + 2];

            // The low sentinel repeats the first y with slope 0, so a line evaluated before the
            // first point gives the first y.
            XValues[0] = double.MinValue;
            YValues[0] = yValues[0];
            Slope[0] = 0.0;
            Intersect[0] = yValues[0];
            SegmentArea[0] = 0.0;
            index++;
            // The first segment is built outside the loop so Area starts from its trapezoid. The
            // loop then adds segments from the second point up to the one before last.
            double X1 = XValues[index] = xValues[0];
            double Y1 = YValues[index] = yValues[0];
            double Ydiff = yValues[1] - Y1;
            double Xdiff = xValues[1] - X1;
            Slope[index] = Ydiff / Xdiff;
            Area = SegmentArea[index] = (Y1 + yValues[1]) * Xdiff * 0.5;
            Intersect[index] = Y1 - X1 * Slope[index];
            for (int i = 1; i < initialLength - 1; i++)
            {
                double Xdiff1 = xValues[i + 1] - xValues[i];
                double Ydiff1 = yValues[i + 1] - yValues[i];
                index++;
                double Slope1 = Slope[index] = Ydiff1 / Xdiff1;


                SegmentArea[index] = (yValues[i + 1] + yValues[i]) * Xdiff1 * 0.5;
                Area += SegmentArea[index];

                Intersect[index] = yValues[i] - xValues[i] * Slope1;

                // When the next x is the same, this row's x is stored Delta below it, keeping
                // XValues rising there.
                if (Math.Abs(xValues[i + 1] - xValues[i]) < Double.Epsilon)
                {
                    XValues[index] = xValues[i] - Delta;
                }
                else
                {
                    XValues[index] = xValues[i];
                }
                YValues[index] = yValues[i];

                if (yValues[i] < MinimumValue)
                {
                    MinimumValue = yValues[i];
                }
                if (yValues[i] > MaximumValue)
                {
                    MaximumValue = yValues[i];
                }
            }

            // The last real point starts no segment: slope 0 and intercept at its y, so lines
            // evaluated here stay at the last y.
            index++;
            XValues[index] = xValues[initialLength - 1];
            YValues[index] = yValues[initialLength - 1];
            if (YValues[index] < MinimumValue)
            {
                MinimumValue = YValues[index];
            }
            if (YValues[index] > MaximumValue)
            {
                MaximumValue = YValues[index];
            }
            Slope[index] = 0.0;
            Intersect[index] = yValues[initialLength - 1];
            SegmentArea[index] = 0.0;

            // The high sentinel at double.MaxValue stops every upward walk before the array end
            // for any finite x.
            index++;
            XValues[index] = double.MaxValue;
            YValues[index] = yValues[initialLength - 1];
            Slope[index] = 0.0;
            Intersect[index] = yValues[initialLength - 1];
            SegmentArea[index] = 0.0;
            Tablesize = index + 1;
        }

        static readonly double Delta = Math.Pow(10.0, -10);
        public double GetYValue(double x, ref int index)
        {
            try
            {
                // The hint is clamped into range, then moved down past rows above x and up past
                // rows below x + Delta. This leaves it on the last row at or just below x.
                if (index >= Tablesize)
                {
                    index = Tablesize - 1;
                }
                if (index < 0)
                {
                    index = 0;
                }
                while (XValues[index] > x)
                {
                    if (index <= 0)
                    {
                        break;
                    }
                    index--;
                }
                while (index + 1 < Tablesize && XValues[index + 1] < x + Delta)
                {
                    index++;
                }
                // An exact hit returns the stored y; otherwise the row's line is used. In the
                // worked example, x = 15 lands on row 2 and gives 2 + 0.3 * 15 = 6.5, while x = -3
                // gives 0 and x = 30 gives 8.
                if (x == XValues[index])
                {
                    return YValues[index];
                }
                else
                {
                    return Intersect[index] + Slope[index] * x;
                }
            }
            catch (Exception)
            {
            }
            // Any exception during the walk is swallowed and becomes NaN.
            return Double.NaN;
        }

        public double GetYValueExtrapolate(double x, ref int index)
        {
            // Before the first point the first segment's line is extended, e.g. x = -10 gives -5.
            // Past the last point the last real segment, row Tablesize - 3, is extended, e.g. x =
            // 30 gives 2 + 0.3 * 30 = 11.
            if (x < XValues[1])
            {
                return Intersect[1] + (x) * Slope[1];
            }

            if (x > XValues[Tablesize - 2])
            {
                return Intersect[Tablesize - 3] + (x) * Slope[Tablesize - 3];
            }

            return GetYValue(x, ref index);
        }

        public double GetYValueLimitCheck(double x, ref int index)
        {
            if (index >= Tablesize)
            {
                index = Tablesize - 1;
            }
            // There is no lower clamp; the low sentinel's double.MinValue stops the downward walk.
            while (XValues[index] > x)
            {
                index--;
            }
            while (XValues[index + 1] < x + Delta)
            {
                index++;
            }

            // Past the last real x the search stops on the last real row, so x itself is checked.
            if (index == 0 || index == Tablesize - 1 || x > HighestX)
            {
                return Double.NaN;
            }

            // The line is used even on an exact hit; in the worked example x = 5 gives 2.5 and x =
            // 20 gives 8.
            return Intersect[index] + Slope[index] * x;
        }

        public double GetYValueForward(double x, ref int index)
        {
            if (index >= Tablesize)
            {
                index = Tablesize - 1;
            }
            // Both walks use x - Delta, so the index ends on the last row strictly below x and the
            // next row's y is returned: the first point at or after x. In the worked example, x =
            // 10 gives 5, x = 15 and x = 20 give 8, and x = -3 gives the first y.
            while (XValues[index] > x - Delta)
            {
                index--;
            }
            while (XValues[index + 1] < x - Delta)
            {
                index++;
            }

            return YValues[index + 1];
        }

        public double GetYValueBackward(double x, ref int index)
        {
            if (index >= Tablesize)
            {
                index = Tablesize - 1;
            }
            while (XValues[index] > x)
            {
                index--;
            }
            while (XValues[index + 1] < x + Delta)
            {
                index++;
            }
            // Index ends on the last point at or before x, whose y is held, e.g. x = 15 gives 5.
            // Row 0 means x precedes the first point, with no earlier value to carry.
            if (index == 0)
            {
                return Double.NaN;
            }

            return YValues[index];
        }

        public double GetSlope(double x, ref int index)
        {
            if (index >= Tablesize)
            {
                index = Tablesize - 1;
            }
            while (XValues[index] > x)
            {
                index--;
            }
            while (XValues[index + 1] < x + Delta)
            {
                index++;
            }
            // Slope of the segment holding x, e.g. 0.3 at x = 15. Before the first point, or from
            // the last point on, it is 0.
            return Slope[index];
        }

        public double GetInvertedLookup(double y, ref int index)
        {
            // index not used, included becasue all function share the same call
            if (Tablesize > 3)
            {
                // A y not below the first y (within Delta) is searched as rising: the scan finds
                // the first row at or above it. Otherwise the scan looks for the first row at or
                // below it. Then x is interpolated from the row before, e.g. y = 6.5 gives ratio
                // (6.5 - 5) / (8 - 5) = 0.5 and x = 10 + 0.5 * 10 = 15.
                if (YValues[1] < y + Delta)
                {
                    for (int i = 2; i < Tablesize; i++)
                    {
                        if (YValues[i] > y - Delta)
                        {
                            double xAxisDifference = XValues[i] - XValues[i - 1];
                            double yAxisRatio = (y - YValues[i - 1]) / (YValues[i] - YValues[i - 1]);
                            return (XValues[i - 1] + yAxisRatio * xAxisDifference);
                        }
                    }
                    // A y past every value in the scan direction gives NaN, e.g. y = 9 in the
                    // worked example.
                    return Double.NaN;
                }
                else
                {
                    for (int i = 2; i < Tablesize; i++)
                    {
                        if (YValues[i] < y + Delta)
                        {
                            double xAxisDifference = XValues[i] - XValues[i - 1];
                            double yAxisRatio = (YValues[i - 1] - y) / (YValues[i - 1] - YValues[i]);
                            return (XValues[i - 1] + yAxisRatio * xAxisDifference);
                        }
                    }
                    return Double.NaN;
                }
            }

            return double.NaN;
        }

        public double GetMaximumValue(double startrange, double endrange)
        {
            // Takes the line at startrange, each inner point's y and the line at endrange, which
            // suffices because straight segments peak at their ends. For [5, 15] these are 2.5, 5
            // and 6.5, so the result is 6.5.
            double startValue = double.MinValue;

            int startindex = 1;
            for (; startindex < Tablesize - 1; startindex++)
            {
                if (XValues[startindex] > startrange)
                {
                    startValue = Intersect[startindex - 1] + startrange * Slope[startindex - 1];

                    break;
                }
            }
            // When startrange is at or past the last point, the start value stays double.MinValue
            // and the result comes from endrange alone.
            for (; startindex < Tablesize; startindex++)
            {
                if (XValues[startindex] > endrange)
                {
                    double endValue = Intersect[startindex - 1] + endrange * Slope[startindex - 1];
                    if (endValue > startValue)
                    {
                        startValue = endValue;
                    }
                    break;
                }
                if (startindex < Tablesize && YValues[startindex] > startValue)
                {
                    startValue = YValues[startindex];
                }
            }
            return startValue;
        }

        public double GetMinimumValue(double startrange, double endrange)
        {
            // Mirror of GetMaximumValue with smaller-than comparisons; [5, 15] gives 2.5.
            double startValue = Double.MaxValue;

            int startindex = 1;

            for (; startindex < Tablesize - 1; startindex++)
            {
                if (XValues[startindex] > startrange)
                {
                    startValue = Intersect[startindex - 1] + startrange * Slope[startindex - 1];

                    break;
                }
            }

            for (; startindex < Tablesize; startindex++)
            {
                if (XValues[startindex] > endrange)
                {
                    double endValue = Intersect[startindex - 1] + endrange * Slope[startindex - 1];
                    if (endValue < startValue)
                    {
                        startValue = endValue;
                    }
                    break;
                }
                if (startindex < Tablesize && YValues[startindex] < startValue)
                {
                    startValue = YValues[startindex];
                }
            }
            return startValue;
        }

        public double GetArea(double startX, double endX)
        {
            double totalArea = 0.0;
            // calculate trapezoid
            double xlength = endX - startX;
            // Empty or reversed ranges give 0.
            if (xlength <= 0)
            {
                return totalArea;
            }
            int startindex = FindIndex(startX);
            int endindex = FindIndex(endX);
            double startY = GetY(startX, startindex);
            double endY = GetY(endX, endindex);
            // Both ends in one segment form a single trapezoid, exact because the segment is
            // straight.
            if (startindex == endindex)
            {
                totalArea = xlength * 0.5 * (startY + endY);
                return totalArea;
            }
            if (startindex >= Tablesize || endindex >= Tablesize)
            {
                return Double.NaN;
            }

            // The sum is the piece from startX to the next point, plus the piece from the last
            // point before endX, plus whole segments between. For [5, 15]: (10 - 5) * 0.5 * (2.5 +
            // 5) = 18.75 plus (15 - 10) * 0.5 * (6.5 + 5) = 28.75 gives 47.5.
            double firstAreaAmount = (XValues[startindex + 1] - startX) * 0.5 * (startY + YValues[startindex + 1]);
            double finalAreaAmount = (endX - XValues[endindex]) * 0.5 * (endY + YValues[endindex]);
            totalArea = firstAreaAmount + finalAreaAmount;
            int index = startindex + 1;
            while (index < endindex) // region fully between start and end X
            {
                totalArea += SegmentArea[index++];
            }
            return totalArea;
        }

        public double GetY(double x, int index)
        {
            // Row 0 gives the first y; other rows use their line, which is flat on the last real
            // row.
            if (index == 0)
            {
                return YValues[1];
            }
            return Intersect[index] + (x) * Slope[index];
        }

        /// <summary>
        /// Walks up from row 1 while the point's x is at or below the query and returns the row
        /// before. In the worked example -3 gives 0, 15 gives 2, and 20 or 25 give 3, as the high
        /// sentinel stops the walk.
        /// </summary>
        public int FindIndex(double startx)
        {
            int index = 1;
            while (XValues[index] <= startx)
            {
                index++;
                if (index >= Tablesize)
                {
                    index = Tablesize - 1;
                    break;
                }
            }
            return index - 1;
        }
    }
}
