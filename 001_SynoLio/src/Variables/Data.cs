/*
 * Wraps a ProcessedLookupTable so callers can evaluate it at an x under a chosen TableMode, and
 * declares an EnumFieldAttribute subclass with an interpolation-type label.
 * SetProcessedLookupTable must run before any GetValue call, since all lookups read the wrapped
 * table. The plain lookup remembers the last x, y and search position between calls. The
 * mode-based overloads search from the start, query a range, or return whole-table totals.
 */
using System;
using SynoLio.Entity;
using SynoLio.Model;
using SynoLio.Utils;

namespace SynoLio.Variables
{
    public class DataInterpolationTypeFields : EnumFieldAttribute
    {
        public string InterpolationTypeLabel { get; set; }
    }

    public class LookupTable
    {
        private string m_name;

        public string Name { get { return m_name; } }

        /// <summary>
        /// Null until SetProcessedLookupTable runs; the `as` cast also leaves it null for any other
        /// IProcessedLookupTable implementation.
        /// </summary>
        private ProcessedLookupTable _processedLookupTable { get; set; }

        /// <summary>
        /// Search hint passed by ref to GetYValue and moved by it, so nearby successive x values
        /// need only a short walk.
        /// </summary>
        private int lastindex = 0;

        /// <summary>
        /// Both start as NaN, so the first GetValue(x) never hits the cache: NaN compares unequal
        /// to everything.
        /// </summary>
        double lastx = Double.NaN;
        double lasty = double.NaN;
        public void SetProcessedLookupTable(IProcessedLookupTable processedLookupTable)
        {
            _processedLookupTable = processedLookupTable as ProcessedLookupTable;
        }

        public LookupTable(IRuntimeModel model, string name)
        {
            m_name = name;

        }

        static readonly double Delta = Math.Pow(10.0,-10);
        /// <summary>
        /// Copies the x values and pulls the earlier of two equal neighbours down by Delta, e.g.
        /// {1, 2, 2, 3} becomes {1, 2 - 1e-10, 2, 3}.
        /// </summary>
        static double[] AdjustValuesOfX(double[] xValues)
        {
            double[] myXValues = new double[xValues.Length];
            for (int i = 0; i < xValues.Length; i++)
            {
                myXValues[i] = xValues[i];

                if ((i > 0)
                    && Math.Abs(xValues[i - 1] - xValues[i]) < Double.Epsilon)
                {
                    myXValues[i - 1] = xValues[i - 1] - Delta;
                }
            }
            return myXValues;
        }
        public double GetValue(double x)
        {

            if (x == lastx)
            {
                return lasty;
            }

            double y = _processedLookupTable.GetYValue(x, ref lastindex);
     
            lastx = x;
            lasty = y;

            return y;
        }

        public double GetValue(double x, TableMode tableMode)
        {
            // A fresh index of 0 each call, so these modes search from the low end and leave the
            // cached hint alone. Modes not listed fall through to the cached plain lookup.
            int index = 0;
            switch (tableMode)
            {
                case TableMode.LookupExtrapolate:
                    return _processedLookupTable.GetYValueExtrapolate(x, ref index);

                case TableMode.LookupInvert:
                    return _processedLookupTable.GetInvertedLookup(x, ref index);

                case TableMode.LookupBounded:
                    return _processedLookupTable.GetYValueLimitCheck(x, ref index);

                case TableMode.LookupSlope:
                    return _processedLookupTable.GetSlope(x, ref index);

                case TableMode.LookupBackward:
                    return _processedLookupTable.GetYValueBackward(x, ref index);

                case TableMode.LookupForward:
                    return _processedLookupTable.GetYValueForward(x, ref index);

                default:
                    break;
            }
            return GetValue(x);
        }
        public double GetValue(TableMode tableMode, double x1, double x2)
        {

            // Each mode and its ByRange twin run the same query over [x1, x2]; any other mode
            // gives NaN.
            switch (tableMode)
            {
                case TableMode.LookupArea:
                case TableMode.LookupAreaByRange:
                    return _processedLookupTable.GetArea(x1, x2);

                case TableMode.LookupMaxValue:
                case TableMode.LookupMaxValueByRange:
                    return _processedLookupTable.GetMaximumValue(x1, x2);

                case TableMode.LookupMinValue:
                case TableMode.LookupMinValueByRange:
                    return _processedLookupTable.GetMinimumValue(x1, x2);
                default:
                    break;
            }
            return Double.NaN;
        }
        public double GetValue(TableMode tableMode)
        {
            // Returns totals computed when the table was built, over its whole x range; other
            // modes give NaN.
            switch (tableMode)
            {
                case TableMode.LookupArea:
                    return _processedLookupTable.Area;
                case TableMode.LookupMaxValue:
                    return _processedLookupTable.MaximumValue;
                case TableMode.LookupMinValue:
                    return _processedLookupTable.MinimumValue;
                default:
                    break;
            }
            return Double.NaN;
        }
    }
}
