/*
 * Runs the tank model with two tanks and then probes the runtime pieces that generated code builds
 * on. These are entity collections and their active array, variable indexes and history types,
 * lookup tables and their inversion, straight-line interpolation of raw data, the attribute value
 * log, and lookups of categories by lower bound.
 */
using System.Linq;
using GeneratedCode.TankModel;
using SynoLio.Entity;
using SynoLio.Variables;
using Xunit;

namespace VentityTests.SynoLio
{
    /// <summary>
    /// The runtime parts that generated model code builds on: collections, entities and their
    /// type information.
    /// </summary>
    public class ModelRuntimeTests
    {
        /// <summary>
        /// Runs the two-tank session and returns run 1's runtime model from the session's status
        /// dictionary, so tests can inspect the collections after the run.
        /// </summary>
        private static TankRuntimeModel RunTwoTanks()
        {
            var session = TankSession.NewRelative(2);
            session.AddInputData(TankSession.Tanks("T1", "North", 1.0, "T2", "South", 2.0));
            TankSession.Run(session);
            return (TankRuntimeModel)session.ModelRunStatusDictionary[1].RuntimeModel;
        }

        [Fact]
        public void CollectionsCountAndListOnlyTheirMembers()
        {
            var tanks = RunTwoTanks().Tanks;
            var t1 = tanks.GetEntity("T1");

            // Removing an id that is not present must change nothing. Removing the same entity
            // twice must lower the count only once.
            tanks.Remove(uint.MaxValue);
            Assert.Equal(2, tanks.GetCount());
            tanks.Remove(t1);
            tanks.Remove(t1);
            Assert.Equal(1, tanks.GetCount());
            // Only the first ActiveArraySize slots hold live entities, so the array is cut there
            // before names are read.
            Assert.Equal(new[] { "T2" }, tanks.ActiveArray.Take(tanks.ActiveArraySize).Select(t => t.EntityName));
            // An unknown variable name gives -1 rather than throwing.
            Assert.Equal(-1, t1.GetDataVariableIndex("Pressure"));
        }

        [Fact]
        public void SavedVariablesHaveTheirOwnHistoryTypes()
        {
            var info = new VE_EntityTypeInformationBase
            {
                EntityTypeName = "Pump", AllVariableNames = new[] { "Pressure", "Flow" }, SavedVariableNames = new[] { "Flow" },
                AllHistoryTypes = new[] { ValueHistoryType.None, ValueHistoryType.Range }, AttributeNames = new string[0],
            };
            info.InitializeTypeInformation();
            // Flow is the only saved variable but the second entry in AllVariableNames. The
            // expected Range is Flow's history type, not None, which belongs to Pressure.
            Assert.Equal(ValueHistoryType.Range, info.GetValueHistoryType(info.GetSavedVariableIndex("Flow")));
        }

        [Fact]
        public void LookupTablesInvertFallingTablesAndLimitToTheirRange()
        {
            // Y falls from 10 to 6 to 0 as x goes 0, 1, 2. The y value 9 lies a quarter of the way
            // from 10 to 6, so the inverted lookup gives x = 0.25. Going forward, x = 1.5 is
            // halfway from 6 to 0, which gives 3. The index is passed by ref as the search
            // position.
            var table = new ProcessedLookupTable(new[] { 0.0, 1, 2 }, new[] { 10.0, 6, 0 });
            var index = 1;
            Assert.Equal(0.25, table.GetInvertedLookup(9, ref index), 10);
            Assert.Equal(3, table.GetYValueLimitCheck(1.5, ref index), 10);
            // The last x gives its own y, but an x beyond the table gives NaN rather than a
            // clamped value.
            Assert.Equal(0, table.GetYValueLimitCheck(2, ref index));
            Assert.True(double.IsNaN(table.GetYValueLimitCheck(5, ref index)));
        }

        [Fact]
        public void StraightLinesRunBetweenTheEarliestAndLatestPoints()
        {
            // The points are given out of time order, as (3, 6) and then (1, 2). Over days 0 to 4
            // the line stays at 2 until day 1, rises 2 per day, and stays at 6 from day 3 on.
            var raw = new RawData(null, new[] { 3.0, 1 }, new[] { 6.0, 2 });
            raw.AlignRawDataToModelTime(new global::SynoLio.TimeControl("Day", 0, 4, 1));
            Assert.Equal(new[] { 2.0, 2, 4, 6, 6 }, raw.InterpolatedStraightLine().Take(5));
        }

        [Fact]
        public void AnAttributeLogListsEveryRunAfterAnAbandonedEnumeration()
        {
            // Each entry starts a run at its time slice that lasts until the next entry, and
            // slices before the first run read as empty.
            var log = new global::SynoLio.Attributes.ValueLog { Slots = 4 };
            log.RLLValues.Add(new global::SynoLio.Attributes.ValueLog.RLLValue { attributeValue = "A", startingTimeSlice = 1 });
            // Taking only the first value abandons the enumeration. B is added afterwards and must
            // still appear in a fresh enumeration.
            Assert.Equal("", log.Values.First());
            log.RLLValues.Add(new global::SynoLio.Attributes.ValueLog.RLLValue { attributeValue = "B", startingTimeSlice = 3 });
            Assert.Equal(new[] { "", "A", "A", "B" }, log.Values);
        }

        [Fact]
        public void CategoriesAreFoundByTheirLowerBounds()
        {
            var model = RunTwoTanks();
            var categories = new VE_CategoryLookupTable(model);
            categories.AddEntry(0, "low");
            categories.AddEntry(10, "high");
            categories.EndInit();
            // Each value takes the category with the highest lower bound not above it, so 5 is low
            // and 10 and 20 are high. -5, below every bound, still gets low.
            Assert.Equal(new[] { "low", "low", "high", "high" }, new[] { -5.0, 5, 10, 20 }.Select(v => model.MyStringManager.UserVisibleText[categories.CategoryIndexValue(v)]));
        }
    }
}
