/*
 * Checks StringUtils naming helpers: making a unique name from a predicate that says which names
 * are free, finding the largest numeric suffix after a prefix, splitting while keeping delimiters,
 * and turning CamelCase into words.
 */
using System.Collections.Generic;
using JalsaRio;
using Xunit;

namespace VentityTests.JalsaRio
{
    public class StringUtilsTests
    {
        [Fact]
        public void UniqueNamesSkipTakenNamesAndRestartFromTheBase()
        {
            var taken = new HashSet<string> { "foo", "foo_1", "foo_2" };
            // The suffix of "foo_7" is dropped back to the base "foo" and counting starts again
            // from 1. foo_1 and foo_2 are taken, so foo_3 comes first, not foo_8.
            Assert.Equal("foo_3", StringUtils.CreateUniqueName("foo_7", n => !taken.Contains(n), separator: "_"));
            // With alwaysAddNumber false, a free base name comes back unchanged.
            Assert.Equal("bar", StringUtils.CreateUniqueName("bar", n => !taken.Contains(n), alwaysAddNumber: false));
        }

        [Fact]
        public void HighestNumericSuffixIgnoresOtherNames()
        {
            // Only names of the form prefix plus digits count, so itemX and other99 are ignored
            // and 10 beats 2 as a number.
            Assert.Equal(10, StringUtils.GetHighestNumericSuffix(new[] { "item2", "item10", "itemX", "other99" }, "item"));
            Assert.Null(StringUtils.GetHighestNumericSuffix(new[] { "itemX" }, "item"));
            Assert.Null(StringUtils.GetHighestNumericSuffix(new string[0], "item"));
        }

        [Fact]
        public void SplittingKeepsTheDelimitersAndCamelCaseBecomesAPhrase()
        {
            Assert.Equal(new[] { "a", ".", "b", "+", "c" }, StringUtils.SplitWithDelimiters("a.b+c", '.', '+'));
            Assert.Equal(new[] { "abc" }, StringUtils.SplitWithDelimiters("abc"));
            Assert.Equal("Max Value Of X", StringUtils.CamelCaseToPhrase("MaxValueOfX"));
        }
    }
}
