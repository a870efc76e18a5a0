using System;

namespace VentityRuntimeFunctions
{
    public static partial class CustomFunctions
    {
        /// <summary>
        /// Concatenate 2 strings
        /// </summary>
        [SynoLio.VentityFuncSpecAttribute("Combine", "Combines 2 to 4 strings delimited by a space.", "Combine(value1, value2)", SynoLio.ObjectIdentifierType.Strings)]
        public static string Combine(string s1, string s2)
        {
            // In C# a null operand concatenates as an empty string, so a null input still leaves
            // the space in place.
            return s1 + " " + s2;
        }

        /// <summary>
        /// Concatenates 3 strings each with a space between
        /// </summary>
        public static string Combine(string s1, string s2, string s3)
        {
            return s1 + " " + s2 + " " + s3;
        }

        /// <summary>
        /// Concatenates 4 strings each with a space between
        /// </summary>
        public static string Combine(string s1, string s2, string s3, string s4)
        {
            return s1 + " " + s2 + " " + s3 + " " + s4;
        }

        /// <summary>
        /// Combine 2 strings with the given delimiter between the two.
        /// </summary>
        [SynoLio.VentityFuncSpecAttribute("CombineWithDelimiter", "Combines 2 to 4 strings delimited by a space.", "CombineWithDelimiter(\"delimiter\",value1, value2)", SynoLio.ObjectIdentifierType.Strings)]
        public static string CombineWithDelimiter(String delimiter, String s1, String s2)
        {
            // The delimiter is inserted only between values, never before the first or after the
            // last.
            return s1 + delimiter + s2;
        }

        /// <summary>
        /// Combines 3 strings with a delimiter between each
        /// </summary>
        public static string CombineWithDelimiter(String delimiter, String s1, String s2, String s3)
        {
            return s1 + delimiter + s2 + delimiter + s3;
        }

        /// <summary>
        /// Combines 4 strings with a delimiter between each
        /// </summary>
        public static string CombineWithDelimiter(String delimiter, String s1, String s2, String s3, String s4)
        {
            return s1 + delimiter + s2 + delimiter + s3 + delimiter + s4;
        }

        /// <summary>
        /// Concatenate 2 strings
        /// </summary>
        [SynoLio.VentityFuncSpecAttribute("Concatenate", "Combines 2 to 4 strings without any spacing", "Concatenate(value1, value2)", SynoLio.ObjectIdentifierType.Strings)]
        public static string Concatenate(string s1, string s2)
        {
            // Null inputs contribute nothing rather than throwing.
            return s1 + s2;
        }

        /// <summary>
        /// Concatenates 3 strings
        /// </summary>
        public static string Concatenate(string s1, string s2, string s3)
        {
            return s1 + s2 + s3;
        }

        /// <summary>
        /// Concatenates 4 strings
        /// </summary>
        public static string Concatenate(string s1, string s2, string s3, string s4)
        {
            return s1 + s2 + s3 + s4;
        }

        /// <summary>
        /// Given a value, round the value to the nearest integer and convert to string
        /// </summary>
        [SynoLio.VentityFuncSpecAttribute("RoundToString", "Rounds the value to the nearest integer and converts to a string", "RoundToString(value)", SynoLio.ObjectIdentifierType.Control)]
        public static string RoundToString(double value)
        {
            // Midpoints round to even, and ToString uses the current culture's number format.
            return Math.Round(value, 0).ToString();
        }
    }
}
