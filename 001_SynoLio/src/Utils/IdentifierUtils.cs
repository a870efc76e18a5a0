using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;

namespace SynoLio.Utils
{
    /// <summary>
    /// Basic identifier generation utilities.
    /// </summary>
    public static class IdentifierUtils
    {
        /// <summary>
        /// The set of characters used as the digits of the identifier.
        /// </summary>
        private static readonly char[] _identifierChars = 
            "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz1234567890_".ToCharArray();

        /// <summary>
        /// Precalculate the number of possible characters for performance.
        /// </summary>
        private static readonly int _identifierCharCount = _identifierChars.Length;

        /// <summary>
        /// Keeps track of the last tick to ensure that the tick we use is unique.
        /// </summary>
        private static long _lastTickCount = 0;

        /// <summary>
        /// Generates an identifier string from the current tick count by converting
        /// the tick count to a number written with the identifier characters as digits.
        /// Waits for a new tick if the current tick equals the last one used.
        /// </summary>
        /// <remarks>This approach is vulnerable when used with high volume inserts since the
        /// ticks resolution is 100 nanoseconds. Which means a tick count shared over 60K unique
        /// values. For most data volumes this is a non-issue.</remarks>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static string GenerateUniqueIdString()
        {
            // Uses local time ticks, so a clock change can repeat a tick already used in an
            // earlier identifier.
            long currentTickCount = DateTime.Now.Ticks;

            // Check the last tick count and try to get a new one if we've the
            //     same one as last time.
            while (_lastTickCount == currentTickCount)
                currentTickCount = DateTime.Now.Ticks;

            // Synchronized keeps two callers from reading and storing the same last tick.
            _lastTickCount = currentTickCount;

            StringBuilder sb = new StringBuilder();

            Stack<char> bits = new Stack<char>();
            // Writes the tick count in base 63 using the identifier characters as digits, least
            // significant first, then the stack reverses them.
            while (currentTickCount > 0)
            {
                int bit = (int)(currentTickCount % _identifierCharCount);
                currentTickCount = currentTickCount / _identifierCharCount;
                bits.Push(_identifierChars[bit]);
            } // while bits 

            while (bits.Count > 0)
            {
                sb.Append(bits.Pop());
            } // while bits to convert

            return sb.ToString();
        } // GenerateUniqueIdString() 
    }
}
