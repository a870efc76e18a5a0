/*
 * Builds an optimisation config with one parameter on the model's Noise Seed and one payoff on
 * tank T1's Level. It checks that Clone gives equal but independent parameter and payoff lists. It
 * also checks that a two-record report survives saving and loading through
 * RuntimeTaskReportOptimizationSerializer.
 */
using System.IO;
using System.Linq;
using SynoLio.Results;
using Xunit;

namespace VentityTests.SynoLio
{
    public class OptimizationTests
    {
        private static ModelOptimizationConfig NewConfig()
        {
            var config = new ModelOptimizationConfig("opt");
            config.Parameters.Items.Add(new OptimizationParameter { EntityType = "model", Variable = "Noise Seed", Min = 0, Max = 10, Initial = 5 });
            config.Payoff.Items.Add(new PayoffItem { EntityType = "Tank", EntityKey = "T1", Variable = "Level", Weight = 1 });
            return config;
        }

        [Fact]
        public void ClonedConfigsAreEqualAndEditsMakeThemDiffer()
        {
            var config = NewConfig();
            var clone = (ModelOptimizationConfig)config.Clone();
            // Equality and hash codes compare the lists by their item values, so a clone stays
            // equal to the original until one of its items changes.
            Assert.Equal(config.Parameters, clone.Parameters);
            Assert.Equal(config.Payoff, clone.Payoff);
            Assert.Equal(config.Payoff.GetHashCode(), clone.Payoff.GetHashCode());
            Assert.Equal(config.Optimizer, clone.Optimizer);
            // If Clone shared its items, these edits would change the original too and the lists
            // would stay equal. The NotEqual checks show the items were copied.
            clone.Parameters.Items[0].Max = 20;
            clone.Payoff.Items[0].Weight = 2;
            Assert.NotEqual(config.Parameters, clone.Parameters);
            Assert.NotEqual(config.Payoff, clone.Payoff);
        }

        [Fact]
        public void TheReportIsWrittenAndReadBackWithSingularParameters()
        {
            var config = NewConfig();
            var report = new RuntimeTaskReportOptimization { Name = "opt" };
            // There is one parameter and one payoff, with parameters listed first, so the payoff
            // names start at index 1 on load.
            report.InitOptimizationParams(new[] { new OptimizationParameterInfo(config.Parameters.Items[0], config) { IsSingular = true } },
                new[] { new PayoffInfo(config.Payoff.Items[0]) });
            // Only the first record has its flag set, and the single improvement record expected
            // after loading depends on that. The field values follow the parameter-then-payoff
            // order.
            report.CreateNewRecord(1, 4.5, true, new[] { 5.0, 9 }, 3);
            report.CreateNewRecord(2, 3.5, false, new[] { 6.0, 8 }, 4);
            var path = Path.GetTempFileName();

            RuntimeTaskReportOptimizationSerializer.SaveToFile(report, path, true);
            var loaded = RuntimeTaskReportOptimizationSerializer.LoadFromFile(path);

            // The UniqueID check shows that loading gives back the same report identity rather
            // than making a new one.
            Assert.Equal(report.UniqueID, loaded.UniqueID);
            Assert.Equal(1, loaded.PayoffNameStartIndex);
            Assert.Equal(new[] { "model.Noise Seed", "T1.Level" }, loaded.FieldInfos.Select(f => f.DisplayName));
            Assert.Equal(new[] { 4.5, 3.5 }, loaded.Records.Select(r => r.Payoff));
            Assert.Equal(new[] { 6.0, 8 }, loaded.Records[1].FieldValues);
            Assert.Equal(4, loaded.Records[1].Seed);
            Assert.Single(loaded.ImprRecords);
        }
    }
}
