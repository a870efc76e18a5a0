/*
 * Checks the two parallel sensitivity APIs side by side: the one in SynoLio.Results and the one
 * aliased as Sens. Every distribution type must draw values inside its range, and those values
 * must vary and repeat under the same seed. A normal draw must keep to the bounds it is given.
 * Cloned configs must compare and hash equal until one is edited, and long parameter lists must
 * hash without an exception.
 */
using System;
using System.Linq;
using SynoLio;
using SynoLio.Results;
using Xunit;
using Sens = SynoLio.Sensitivity;

namespace VentityTests.SynoLio
{
    public class SensitivityConfigTests
    {
        // Min, Max, then the type's own parameters, and the range every draw must fall in.
        private static readonly (SensitivityDistributionType type, double[] p, double low, double high)[] Cases =
        {
            (SensitivityDistributionType.Uniform, new[] { 2.0, 6 }, 2, 6),
            (SensitivityDistributionType.Normal, new[] { 0.0, 10, 5, 1 }, 0, 10),
            (SensitivityDistributionType.Binomial, new[] { 0.0, 0, 0.5, 4 }, 0, 4),
            (SensitivityDistributionType.NegativeBinomial, new[] { 0.0, 0, 0.5, 3 }, 0, 1000),
            (SensitivityDistributionType.Exponential, new[] { 0.0, 0, 2 }, 0, 1000),
            (SensitivityDistributionType.Poisson, new[] { 0.0, 0, 3 }, 0, 1000),
            (SensitivityDistributionType.Gamma, new[] { 0.0, 0, 2, 1 }, 0, 1000),
            (SensitivityDistributionType.Triangular, new[] { 0.0, 0, 1, 3, 2 }, 1, 3),
            (SensitivityDistributionType.Beta, new[] { 0.0, 0, 2, 5 }, 0, 1),
            (SensitivityDistributionType.Weibull, new[] { 0.0, 0, 2, 1 }, 0, 1000),
            (SensitivityDistributionType.Vector, new[] { 1.0, 2, 0.5 }, 1, 2),
        };

        [Fact]
        public void EveryDistributionDrawsItsValuesFromASeededServer()
        {
            foreach (var (type, p, low, high) in Cases)
            {
                // The same type is looked up in the other namespace by parsing its name into that
                // enum, so both enums must share member names.
                var results = SensitivityDistributionBase.GetDistribution(type);
                var sens = Sens.SensitivityDistributionBase.GetDistribution((Sens.SensitivityDistributionType)Enum.Parse(typeof(Sens.SensitivityDistributionType), type.ToString()));
                // Each pair is a distribution's own parameter array and its draw method, so the
                // loop runs identical checks on both implementations.
                foreach (var (parameters, draw) in new (double[], Func<double[], VentityRandomServer, double>)[] { (results.Params, results.GetValue), (sens.Params, sens.GetValue) })
                {
                    // The case's values overwrite the start of the default parameter array, and
                    // any later defaults stay as they were.
                    Array.Copy(p, parameters, p.Length);
                    // Two servers share one seed: the first feeds the range checks, and the second
                    // must reproduce the same 50 draws.
                    var first = new VentityRandomServer(5);
                    var second = new VentityRandomServer(5);
                    var draws = Enumerable.Range(0, 50).Select(i => draw(parameters, first)).ToArray();
                    Assert.All(draws, d => Assert.InRange(d, low, high));
                    Assert.True(draws.Distinct().Count() > 1, type + " draws one value only");
                    if (type != SensitivityDistributionType.Vector)
                    {
                        Assert.Equal(draws, Enumerable.Range(0, 50).Select(i => draw(parameters, second)));
                    }
                    else
                    {
                        // The vector type cycles from Min 1 to Max 2 in steps of 0.5 and then
                        // starts over at 1.
                        Assert.Equal(new[] { 1.0, 1.5, 2, 1, 1.5, 2 }, draws.Take(6));
                    }
                }
            }
        }

        [Fact]
        public void ANormalDrawKeepsToTheBoundsItIsGiven()
        {
            var results = SensitivityDistributionBase.GetDistribution(SensitivityDistributionType.Normal);
            var sens = Sens.SensitivityDistributionBase.GetDistribution(Sens.SensitivityDistributionType.Normal);
            // The stored second parameter becomes 100, but each draw is passed its own array with
            // bounds 4.5 and 5.5. The range check therefore shows that GetValue reads its bounds
            // from the array it is given.
            results.Params[1] = sens.Params[1] = 100;
            var server = new VentityRandomServer(3);
            foreach (var draw in new Func<double[], VentityRandomServer, double>[] { results.GetValue, sens.GetValue })
            {
                Assert.All(Enumerable.Range(0, 50).Select(i => draw(new[] { 4.5, 5.5, 5, 1 }, server)), d => Assert.InRange(d, 4.5, 5.5));
            }
        }

        [Fact]
        public void ClonedConfigsAreEqualAndEditsMakeThemDiffer()
        {
            var config = new ModelSensitivityConfig("s") { Settings = new SensitivitySettings { Seed = 1234, MaxSamples = 64 } };
            // The entity type name contains a space, which NormalizedEntityType turns into an
            // underscore.
            config.Parameters.Items.Add(new SensitivityParameter { EntityType = "MGT Event", Variable = "Level", Distribution = SensitivityDistributionBase.GetDistribution(SensitivityDistributionType.Beta) });
            // The clone must copy the distribution too. Editing the clone's parameter afterwards
            // makes the two lists unequal.
            var clone = (ModelSensitivityConfig)config.Clone();
            Assert.Equal(config.Parameters, clone.Parameters);
            Assert.Equal(config.Parameters.GetHashCode(), clone.Parameters.GetHashCode());
            Assert.Equal<(int?, int)>((1234, 64), (clone.Settings.Seed, clone.Settings.MaxSamples));
            Assert.Equal("MGT_Event", clone.Parameters.Items[0].NormalizedEntityType);
            clone.Parameters.Items[0].Distribution.Params[2] = 3;
            Assert.NotEqual(config.Parameters, clone.Parameters);

            var other = new Sens.ModelSensitivityConfig("s") { Settings = new Sens.SensitivitySettings { Seed = 1234, MaxSamples = 64 } };
            other.Parameters.Items.Add(new Sens.SensitivityParameter { EntityType = "Tank", Variable = "Level" });
            var otherClone = (Sens.ModelSensitivityConfig)other.Clone();
            Assert.Equal(other.Parameters, otherClone.Parameters);
            Assert.Equal(other.Parameters.GetHashCode(), otherClone.Parameters.GetHashCode());
            Assert.Equal<(int?, int)>((1234, 64), (otherClone.Settings.Seed, otherClone.Settings.MaxSamples));
            // In the Sens API, changing the entity ID alone is enough to break equality.
            otherClone.Parameters.Items[0].EntityID = "T1";
            Assert.NotEqual(other.Parameters, otherClone.Parameters);

            // The list hashes are wrapping sums of the item hashes, so a long list must not throw.
            var optimization = new ModelOptimizationConfig("o");
            // Each of the four list kinds gets a hundred items.
            foreach (var name in Enumerable.Range(0, 100).Select(i => "V" + i))
            {
                config.Parameters.Items.Add(new SensitivityParameter { EntityType = "Tank", Variable = name });
                other.Parameters.Items.Add(new Sens.SensitivityParameter { EntityType = "Tank", Variable = name });
                optimization.Parameters.Items.Add(new OptimizationParameter { EntityType = "Tank", Variable = name });
                optimization.Payoff.Items.Add(new PayoffItem { EntityType = "Tank", Variable = name });
            }
            Assert.All(new object[] { config.Parameters, other.Parameters, optimization.Parameters, optimization.Payoff }, list => Assert.Null(Record.Exception(() => list.GetHashCode())));
        }
    }
}
