/*
 * Turns any string into an identifier-like form of lowercase ASCII letters and digits, single
 * underscores and hex escapes. Each result is stored in a static dictionary keyed by the exact
 * input, so a repeated call returns the stored string. Null and empty input give an empty string
 * and are not cached.
 */
using System.Collections.Generic;
using System.Text;

namespace SynoLio.Naming
{
    public static class AttributeLiteralNormalizer
    {
        private static readonly Dictionary<string, string> _Cache = new Dictionary<string, string>();

        public static string Normalize(string literal)
        {
            // The input is kept because literal is lowercased below, and the cache must be keyed
            // by what callers pass in.
            var origLiteral = literal;
            if (string.IsNullOrEmpty(literal))
            {
                return string.Empty;
            }
            if (_Cache.ContainsKey(literal))
            {
                return _Cache[literal];
            }
            literal = literal.ToLower();
            var builder = new StringBuilder();
            var lastCharWasUnderscore = false;
            for (var i = 0; i < literal.Length; i++)
            {
                char letter = literal[i];

                if (letter<=127 && char.IsLetterOrDigit(letter))
                {
                    lastCharWasUnderscore = false;
                    builder.Append(letter);
                    continue;
                }
                if (letter == ' ' || letter == '_')
                {
                    if (!lastCharWasUnderscore)
                    {
                        builder.Append('_');
                    }
                    lastCharWasUnderscore = true;
                    continue;
                }
                // Any other character becomes 'X' plus its code point in uppercase hex, so "A-b
                // c" gives "aX2Db_c". A surrogate pair is read as one code point and its low half
                // is skipped.
                lastCharWasUnderscore = false;
                builder.Append('X');
                builder.Append(char.ConvertToUtf32(literal,i).ToString("X2"));
                if (char.IsHighSurrogate(literal[i]))
                    i++;
            }
            var normalized = builder.ToString();
            _Cache.Add(origLiteral, normalized);
            return normalized;
        }
    }
}
