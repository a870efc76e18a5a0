/*
 * Exercises the shared application services: preferences saved to an XML file in the app data
 * folder, registry-backed settings, the version string, node-type display names and identifier
 * categories, seeded random sources, value equality of tags and locators, rename descriptor
 * formatting, and channel filtering in the console pane writer. Several tests read and write
 * process-wide static state, such as the preference cache, the registry settings and the random
 * singletons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JalsaRio.Storable;
using VentityGlobals;
using VentityGlobals.CommonModelStructure;
using Xunit;

namespace VentityTests.VentityGlobals
{
    public class GlobalsTests
    {
        [Fact]
        public void PreferencesAreSavedAndReadBackFromTheAppDataFolder()
        {
            // A fresh GUID makes sure the value read back can only come from this run's write, not
            // from an earlier run's file.
            var value = Guid.NewGuid().ToString();
            AppGlobals.AppPreferences.PutString("test", value);
            AppGlobals.SaveAppPreferences();

            // Clearing the private static preferences field through reflection means the next read
            // cannot return the object that was just written to.
            typeof(AppGlobals).GetField("_appPrefs", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

            Assert.Equal(value, AppGlobals.AppPreferences.GetString("test"));
            // Reading VentityConfig.xml directly, without going through AppGlobals, checks that
            // the value actually reached the file on disk.
            Assert.Equal(value, StorableProperties.NewFromXmlFile(Path.Combine(AppInfo.AppDataDirPath, "VentityConfig.xml")).GetString("test"));
        }

        [Fact]
        public void RegistryValuesAreWrittenAndReadBack()
        {
            // Each setter is followed by reading the same property back, so the test covers both
            // directions of the registry storage.
            AppRegistry.VentitySerialNo = 1234;
            AppRegistry.LicenseFile = "licence.lic";

            Assert.Equal(1234, AppRegistry.VentitySerialNo);
            Assert.Equal("licence.lic", AppRegistry.LicenseFile);
        }

        [Fact]
        public void TheVersionStringDropsAZeroBuild()
        {
            // The expected string has two parts, with no trailing build component.
            Assert.Equal("5.3", AppGlobals.AppVersionStr);
        }

        [Fact]
        public void NodeTypesHaveDisplayNamesAndIdentifiersHaveCategories()
        {
            Assert.Equal("Entity Type", ModelTreeNodeType.EntityType.GetDisplayName());
            Assert.Equal("Chart", ModelTreeNodeType.Plot.GetDisplayName());
            // Stock takes two steps to reach its category: it is first mapped to an identifier
            // type, and that type is then mapped to a category.
            Assert.Equal(ObjectIdentifierCategory.Variable, ModelTreeNodeType.Stock.ToObjectIdentifierType().ToCategory());
            Assert.Equal(ObjectIdentifierCategory.Collections, ObjectIdentifierType.Conditional.ToCategory());
            Assert.Equal(ObjectIdentifierCategory.Function, ObjectIdentifierType.Random.ToCategory());
            // Unknown falls into the Other category.
            Assert.Equal(ObjectIdentifierCategory.Other, ObjectIdentifierType.Unknown.ToCategory());
        }

        [Fact]
        public void TheRandomSourcesRepeatTheirDrawsForTheSameSeed()
        {
            // ToArray forces the draws to happen inside the lambda; a lazy sequence would only
            // draw when Assert enumerated it, after the later resets.
            Func<IEnumerable<double>> draws = () => Enumerable.Range(0, 5).SelectMany(i => new[]
            {
                RandomServer.Instance.DefaultChannel.NextDouble(), RandomNormal.sample(0, 1), RandomGamma.sample(2, 1),
                RandomBinomial.sample(0.5, 4), RandomNegativeBinomial.sample(0.5, 3), RandomPoisson.sample(3)
            }).ToArray();
            // Both sources are reset before each batch, because each batch mixes draws from the
            // server's default channel with the distribution samplers.
            RandomServer.Instance.Reset(9);
            DistroRandomSource.Instance.Reset(9);
            var first = draws();
            RandomServer.Instance.Reset(9);
            DistroRandomSource.Instance.Reset(9);
            Assert.Equal(first, draws());
            RandomServer.Instance.Reset(10);
            DistroRandomSource.Instance.Reset(10);
            // Seed 10 must give a different sequence from seed 9, so equal results above are not
            // just a constant output.
            Assert.NotEqual(first, draws());
        }

        [Fact]
        public void LocatorsAndTagsAreEqualByValue()
        {
            var tag = new CapsuleTag(ModelTreeNodeType.EntityType, "Tank");
            var same = new CapsuleTag(ModelTreeNodeType.EntityType, "Tank");
            Assert.True(tag == same);
            Assert.Equal(tag.GetHashCode(), same.GetHashCode());
            Assert.NotEqual(tag, new CapsuleTag(ModelTreeNodeType.Collection, "Tank"));
            // Comparing with null through the == operator must return false rather than throw.
            Assert.False(tag == null);

            var locator = new ModelItemLocator(tag, ModelTreeNodeType.Stock, "Level");
            var sameLocator = new ModelItemLocator(same, ModelTreeNodeType.Stock, "Level");
            Assert.True(locator == sameLocator);
            Assert.Equal(locator.GetHashCode(), sameLocator.GetHashCode());
            // A locator that differs only by its null parent tag is not equal to one with a
            // parent.
            Assert.NotEqual(locator, new ModelItemLocator(null, ModelTreeNodeType.Stock, "Level"));
            Assert.Equal("ModelItemLocator : Stock \"Level\" in EntityType \"Tank\"", locator.ToString());
        }

        [Fact]
        public void RenameDescriptorsListEveryField()
        {
            var rename = new RenameDescriptor(null, ModelTreeNodeType.EntityType, "Tank", "Vessel",
                new CapsuleTag(ModelTreeNodeType.EntityType, "Tank"), new CapsuleTag(ModelTreeNodeType.EntityType, "Vessel"));
            // Field names are right-aligned to the longest name, and a null parent prints as
            // <null>. Replacing CRLF with LF lets the expected text match on any platform.
            Assert.Equal("RenameDescriptor {\n  ParentTag = <null>\n   ItemType = EntityType\n    OldName = Tank\n    NewName = Vessel\n" +
                "     OldTag = EntityType:Tank\n     NewTag = EntityType:Vessel\n}\n", rename.ToFullString().Replace("\r\n", "\n"));
        }

        [Fact]
        public void TheConsoleWriterKeepsOnlyEnabledChannels()
        {
            var writer = new ConsolePaneWriter();
            var events = new List<TextChangedEventArgs.EventType>();
            // The handler records each change type, so the test can check which calls raised
            // events.
            writer.TextChanged += (s, e) => events.Add(e.ChangeType);

            writer.Append("x");
            writer.AppendWithTimestamp(ConsolePaneWriter.Channel.ModelExecution, "run");
            // The Reporting channel is not enabled here, so this line is dropped and raises no
            // event.
            writer.AppendWithTimestamp(ConsolePaneWriter.Channel.Reporting, "hidden");

            Assert.StartsWith("x\n", writer.Text);
            Assert.EndsWith(": run\n", writer.Text);
            Assert.DoesNotContain("hidden", writer.Text);
            writer.Clear();
            Assert.Equal("", writer.Text);
            // Only two Append events are expected, one for "x" and one for "run"; Clear raises
            // Replace.
            Assert.Equal(new[] { TextChangedEventArgs.EventType.Append, TextChangedEventArgs.EventType.Append, TextChangedEventArgs.EventType.Replace }, events.ToArray());
        }
    }
}
