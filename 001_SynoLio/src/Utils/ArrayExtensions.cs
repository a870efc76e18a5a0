/*
 * Fills an array with a repeated pattern of values. It first copies the pattern to the front, then
 * copies the filled prefix onto the slots after it, so each pass doubles the filled length and the
 * loop runs in logarithmic steps.
 */
using System;

namespace SynoLio.Utils
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Fills the destination array by repeating the given values, doubling the copied block on each pass.
        /// </summary>
        public static void Fill<T>(this T[] destinationArray, params T[] value)
        {
            if (destinationArray == null)
            {
                throw new ArgumentNullException("destinationArray");
            }

            if (value.Length > destinationArray.Length)
            {
                throw new ArgumentException("Length of value array must not be more than length of destination");
            }

            if (value.Length == 0)
            {
                return;
            }

            Array.Copy(value, destinationArray, value.Length);

            int copyLength = value.Length;
            int nextLength;
            // With 10 slots and 3 values, slots 0-2 hold the pattern, then that prefix is copied
            // to 3-5, giving 6 filled; 12 is not below 10, so the last copy moves the remaining 4.
            while ((nextLength = copyLength << 1) < destinationArray.Length)
            {
                Array.Copy(destinationArray, 0, destinationArray, copyLength, copyLength);
                copyLength = nextLength;
            }

            Array.Copy(destinationArray, 0, destinationArray, copyLength, destinationArray.Length - copyLength);
        }
    }
}
