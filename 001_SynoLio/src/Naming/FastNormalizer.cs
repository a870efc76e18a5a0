/*
 * Builds a name from user text by optionally lowercasing it and letting a reserved-word normalizer
 * supply the whole answer. Otherwise it copies characters, collapses each run of whitespace,
 * quotes and underscores into one replacement character, and spells out '$', '@' and '#' as words.
 */
using System;
using System.Text;

namespace SynoLio.Naming
{
    public static class FastNormalizer
    {
        public static string Normalize(string userInput, char replacementChar, bool toLower, bool mungeKeyword = true)
        {
            if (string.IsNullOrEmpty(userInput))
            {
                return string.Empty;
            }
            string normalized;

            if (mungeKeyword)
            {
                // A non-empty result here is returned as is, so none of the separator or symbol
                // handling below applies to it.
                normalized = ReservedWordNormalizer.Normalize(userInput, toLower);
                if (!string.IsNullOrEmpty(normalized))
                {
                    return normalized;
                }
            }

            var pendingTransform = false;
            var pendingReplacement = false;
            var result = new StringBuilder();
            var working = toLower ? userInput.ToLower() : userInput;

            for (var i = 0; i < working.Length; i++)
            {
                var c = working[i];
                switch (c)
                {
                    case '\t':
                    case '\n':
                    case '\f':
                    case '\r':
                    case ' ':
                    case '"':
                    case '\'':
                    case '_':
                        pendingReplacement = true;
                        continue;
                }
                // A separator run is written only when a kept character comes after an earlier
                // kept character, so leading and trailing runs vanish: "  a b__$" with '-' gives
                // "a-b-dollar".
                if (pendingTransform && pendingReplacement)
                {
                    result.Append(replacementChar);
                }
                pendingTransform = true;
                pendingReplacement = false;

                switch (c)
                {
                    case '$':
                        result.Append("dollar");
                        break;
                    case '@':
                        result.Append("ampersand");
                        break;
                    case '#':
                        result.Append("hashtag");
                        break;
                    default:
                        result.Append(c);
                        break;
                }
            }

            return result.ToString();
        }
    }
}
