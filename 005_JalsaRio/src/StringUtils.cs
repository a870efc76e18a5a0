namespace JalsaRio {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Utilities relating to string handling.
    /// </summary>
    public static class StringUtils {
        //VERY simplistic way of stripping trailing integers, but working for now. Will strip trailing
        //numbers from foo123 or foo, without needing to track an underscore or anything. This allows
        //for unique string name creation without having to test something like: if (baseName 
        //contains a underscore number at the end) { ...
        private static readonly Regex _stripTrailingNumsRegex = new Regex(@"(.*\D)\d*");
        /// <summary>
        /// Adds a number to the end of a string, or increments the number on the end if
        /// there is one. Ex.: "aaa" becomes "aaa1", but "bbb1" becomes "bbb2".
        /// </summary>
        /// <param name="alwaysAddNumber">Check for the top
        /// number first, or force adding a number?</param>
        /// <param name="startNum">The number to start with, which
        /// is added onto baseName. Each increment is starNum + counter.</param>
        public static string CreateUniqueName(
            string baseName,
            Func<string, bool> isNameAvailable,
            bool alwaysAddNumber = true,
            int startNum = 1,
            string separator = "",
            bool trimTrailingDigits = true
        ) {
            if (trimTrailingDigits) {
                // Example: "foo12" gives "foo". An all-digit name has no non-digit, so the match
                // fails and it is kept.
                Match match = _stripTrailingNumsRegex.Match(baseName);
                if (match.Success) {
                    baseName = match.Groups[1].Value;
                }
            }
            if ((separator.Length > 0) && baseName.EndsWith(separator)) {
                // With separator "_", "foo_3" first becomes "foo_", then "foo", so numbering
                // restarts from the plain base.
                baseName = baseName.Remove(baseName.Length - separator.Length);
            }
            if (!alwaysAddNumber && isNameAvailable(baseName)) {
                return baseName;
            }
            int counter = startNum;
            string name;
            do {
                // Counting starts at startNum: "foo" with "_" and 1 tries "foo_1", "foo_2", and so
                // on. The loop stops only when isNameAvailable returns true.
                name = baseName + separator + counter;
                counter++;
            } while (!isNameAvailable(name));
            return name;
        }//end CreateUniqueName


        /// <summary>
        /// Returns the highest numeric suffix in a collection of strings with a given baseName.
        /// </summary>
        /// <returns>Returns the highest number as an int,
        /// or null if there are no digits suffixing baseName in the list.</returns>
        public static int? GetHighestNumericSuffix(IEnumerable<string> items, string baseText) {
            if (!items.Any()) {
                return null;
            }
            //Base text is regex-escaped, just in case. Then we create the regex to parse numbers.
            baseText = baseText == null ? "" : Regex.Escape(baseText);
            var regex = new Regex(@"\A" + baseText + @"(\d+)\z");
            int? maxNum = null;
            //Iterate through the whole list, skipping over items that don't match well.
            foreach (var item in items) {
                Match match = regex.Match(item);
                // Items not exactly base text plus digits are skipped, as are suffixes beyond int
                // range that TryParse rejects. ["item2","item10","itemX"] with "item" gives 10.
                if (match.Success && int.TryParse(match.Groups[1].Value, out int num)) {
                    if (!maxNum.HasValue || maxNum < num) {
                        maxNum = num;
                    }
                }
            }
            // null both for an empty list and when no item matches.
            return maxNum;
        }//end GetHighestNumericSuffix


        /// <summary>
        /// Split a delimited file path into its components, replace the last component with the
        /// given string, and rejoin. This is very useful when splitting along dot namespace-
        /// separators. Ex.: Replacing only the file part of "ns.class.file" when either part may
        /// contain numbers or underscores.
        /// </summary>
        public static string ReplaceLastComponent(string text, string replacement, char delimiter = '.') {
            var parts = text.Split(delimiter);
            // "ns.class.file" with "x" gives "ns.class.x"; text without the delimiter becomes just
            // the replacement.
            parts[parts.Length - 1] = replacement;
            return String.Join(delimiter.ToString(), parts);
        }//end ReplaceLastComponent

        /// <summary>
        /// stopIndex is inclusive: "abcdef", 1, 3, "X" gives "aXef".
        /// </summary>
        public static string ReplaceTextRange(string text, int startIndex, int stopIndex, string replacement) {
            var prefixPart = startIndex == 0 ? "" : text.Substring(0, startIndex);
            var postfixPart = stopIndex == text.Length - 1 ? "" : text.Substring(stopIndex + 1, text.Length - (stopIndex + 1));
            return prefixPart + replacement + postfixPart;
        }//end ReplaceTextRange


        /// <summary>
        /// Splits a string and returns the components while preserving the delimiters.
        /// </summary>
        /// <param name="text">The string to split.</param>
        /// <param name="delimiters">The delimiter chars to be certain to include.</param>
        /// <returns>An array containing the split components and delimiters.</returns>
        public static string[] SplitWithDelimiters(string text, params char[] delimiters) {
            if (string.IsNullOrEmpty(text)) {
                return new string[] { "" };
            } else if ((delimiters == null) || !delimiters.Any()) {
                return new string[] { text };
            }
            var subStrings = text.Split(delimiters.ToArray());
            // Delimiters are collected in text order, one fewer than the split parts, so pairing
            // them by index rebuilds the text.
            var delimArray = text.Where(ch => delimiters.Contains(ch)).ToArray();
            //In a list, add the substrings with delimiters added between for each pair created by the split
            var intercalated = new List<string>();
            for (int i = 0; i < delimArray.Length; i++) {
                intercalated.Add(subStrings[i]);
                intercalated.Add(delimArray[i].ToString());
            }
            //Add the last component
            intercalated.Add(subStrings[subStrings.Length - 1]);
            return intercalated.ToArray();
        }//end SplitWithDelimiters


        /// <summary>
        /// Tests if one string equals another except if null or empty. Then only null == null or empty == empty or null == empty.
        /// </summary>
        public static bool EqualOrBothNOE(string str1, string str2) {
            if (string.IsNullOrEmpty(str1)) {
                return string.IsNullOrEmpty(str2);
            }
            return string.Equals(str1, str2);
        }//end EqualOrBothNOE


        /// <summary>
        /// Splits a camel-case string into words separated by spaces.
        /// </summary>
        public static string CamelCaseToPhrase(string source) {
            // Split on an empty string, using a regex positive lookbehind and lookahead:
            return String.Join(" ", Regex.Split(source, "(?<=\\S)(?=[A-Z])"));
        }//end CamelCaseToPhrase


        /// <summary>
        /// Returns an array of Unicode codepoints (numbers) from a string. Handles
        /// surrogate pairs correctly.
        /// </summary>
        public static int[] StringToCodePoints(string str) {
            var points = new List<int>(str.Length);
            for (int i = 0; i < str.Length; i++) {
                // str must hold well-formed surrogate pairs; ConvertToUtf32 throws on a lone
                // surrogate.
                points.Add(char.ConvertToUtf32(str, i));
                if (char.IsHighSurrogate(str[i])) {
                    // Skips the low half of a pair already read as one code point.
                    i += 1;
                }
            }
            return points.ToArray();
        }//end StringToCodePoints

        #region GUID creation

        public static string CreateGuid(string name) {
            if (!string.IsNullOrEmpty(name)) {
                using (var hasher = SHA256.Create()) {
                    // The same name always yields the same GUID on one machine; Encoding.Default
                    // is the system ANSI code page, so non-ASCII names can differ across machines.
                    // Only the first 16 of 32 hash bytes are used.
                    var sha256Hash = hasher.ComputeHash(System.Text.Encoding.Default.GetBytes(name));
                    var hashGuid = new Guid(sha256Hash.Take(16).ToArray());
                    return hashGuid.ToString();
                }
            }
            // A null or empty name gets a random GUID.
            return Guid.NewGuid().ToString();
        }//end CreateGuid

        public static string GetRandomString() {
            // GetRandomFileName returns an 8.3 name, so the result is 11 characters.
            return (Path.GetRandomFileName()).Replace(".", ""); //removes the period.
        }//end GetRandomString

        #endregion


        /// <summary>
        /// Gets a numeric timestamp from a .NET DateTime object for use in filenames.
        /// </summary>
        /// <param name="dateTime">DateTime object to decompose into an ASCII string.</param>
        /// <returns>A string formatted as "YYYYMMDDhhmm" representing a date and time.</returns>
        public static string DateTimeToAsciiNumericString(DateTime dateTime) {
            // Only the year is unpadded; minutes are the finest unit, so calls in the same minute
            // give equal strings.
            var YYYY = dateTime.Year.ToString();
            var MM = dateTime.Month.ToString("D2");
            var DD = dateTime.Day.ToString("D2");
            var hh = dateTime.Hour.ToString("D2");
            var mm = dateTime.Minute.ToString("D2");
            return YYYY + MM + DD + hh + mm;
        }//end DateTimeToAsciiNumericString

    }
}
