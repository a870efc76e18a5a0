/*
 * Comparers for doubles that never return 0, so ties are still ordered: on equal values the
 * ascending ones put x after y, and the descending one puts x before y.
 */
using System.Collections;
using System.Collections.Generic;

namespace SynoLio.Utils
{
    public class DoubleCompareWithEqualASCEND : IComparer<double>
    {
        public int Compare(double x, double y)
        {
            return (x >= y) ? 1 : -1;
        }
    }

    public class DoubleCompareWithEqualDESCEND : IComparer<double>
    {
        public int Compare(double x, double y)
        {
            return (x < y) ? 1 : -1;
        }
    }

    public class DoubleCompareWithEqualASCEND_NG : IComparer
    {
        public int Compare(object x, object y)
        {
            return ((double)x >=(double) y) ? 1 : -1;
        }
    }
}
