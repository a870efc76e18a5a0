/*
 * Checks the naming rules that turn user names into runtime identifiers. Spaces become
 * underscores, symbols are spelt out and reserved words get a prefix, and applying the rule a
 * second time changes nothing. Runtime names must also map back to entity type names and
 * collection names.
 */
using SynoLio.Naming;
using Xunit;

namespace VentityTests.SynoLio
{
    public class NamingTests
    {
        [Theory]
        [InlineData("MGT Event", "MGT_Event")]
        [InlineData("cost $", "cost_dollar")]
        [InlineData("class", "VE_class")]
        public void UserNamesBecomeRuntimeNamesAndApplyingTwiceChangesNothing(string userName, string runtimeName)
        {
            // The false argument leaves reserved-word matching case-sensitive, so only the
            // lowercase keyword class is marked.
            Assert.Equal(runtimeName, VarNameNormalizer.FromUserInputForm(userName, false));
            Assert.Equal(runtimeName, VarNameNormalizer.FromUserInputForm(runtimeName, false));
        }

        [Fact]
        public void ReservedWordsAreMarkedInTheCaseAskedFor()
        {
            // With true, reserved words match regardless of case and take a lowercase prefix, and
            // a name that already has the prefix stays as it is.
            Assert.Equal("ve_class", VarNameNormalizer.FromUserInputForm("Class", true));
            Assert.Equal("ve_class", VarNameNormalizer.FromUserInputForm("ve_class", true));
            Assert.Equal("Class", VarNameNormalizer.FromUserInputForm("Class", false));
            // A word that is not reserved normalises to an empty string, not to itself.
            Assert.Equal(string.Empty, ReservedWordNormalizer.Normalize("tank", false));
        }

        [Fact]
        public void EntityTypeNamesRoundTripThroughTheRuntimeForm()
        {
            var runtimeName = VarNameNormalizer.FromUserInputForm("MGT Event", false);
            Assert.Equal("MGT Event", VarNameNormalizer.DenormalizeEntityTypeName(runtimeName));
        }

        [Fact]
        public void CollectionNamesMapOntoTheirEntityTypes()
        {
            Assert.Equal("MGT_Event", NamingService.GetCollectionRuntimeNameFromCollectionName("MGT Event"));
            Assert.Null(NamingService.GetCollectionRuntimeNameFromCollectionName(null));
            // The bracketed part is dropped. true returns the runtime form with underscores, and
            // false keeps the user's spacing.
            Assert.Equal("MGT_Event", NamingService.GetCollectionTypeNameFromRuntimeTypeName("MGT Event[Unit]", true));
            Assert.Equal("MGT Event", NamingService.GetCollectionTypeNameFromRuntimeTypeName("MGT Event[]", false));
            Assert.Equal("Tank", NamingService.GetElementTypeNameFromCollectionTypeName("Tank[Region]"));
        }
    }
}
