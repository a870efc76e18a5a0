/*
 * Checks the runtime function library against fixed expected values: math helpers, logic over the
 * entities of a tank model run, normal-distribution statistics, string joining, calendar
 * projection from a date, and priority and market allocation. One test runs a model session and
 * reads entities from the run's runtime model. The allocation tests pass output arrays that the
 * methods fill, and they reuse one array across two calls.
 */
using System;
using GeneratedCode.TankModel;
using VentityTests.SynoLio;
using VentityRuntimeFunctions;
using Xunit;
using F = VentityRuntimeFunctions.CustomFunctions;

namespace VentityTests.VentityRuntimeFunctions
{
    public class FunctionTests
    {
        [Fact]
        public void MathFunctions()
        {
            Assert.Equal(5, F.Max(1, 5, 3));
            Assert.Equal(-2, F.Min(4, -2, 0, 7));
            // ZIDZ gives 0 on a zero divisor; XIDZ returns its third argument instead (9), and
            // with divisor 2 it divides normally, 3 / 2 = 1.5.
            Assert.Equal(0, F.ZIDZ(3, 0));
            Assert.Equal(9, F.XIDZ(3, 0, 9));
            Assert.Equal(1.5, F.XIDZ(3, 2, 9));
            // With these arguments Step gives 0 before time 2 and 4 from time 2 onwards.
            Assert.Equal(new[] { 0.0, 4, 4 }, new[] { F.Step(1, 4, 2), F.Step(2, 4, 2), F.Step(3, 4, 2) });
            // The ramp is 0 at time 1, rises to 2 at time 3, and is held at 4 by time 9 instead of
            // continuing to rise.
            Assert.Equal(new[] { 0.0, 2, 4 }, new[] { F.Ramp(1, 2, 2, 4), F.Ramp(3, 2, 2, 4), F.Ramp(9, 2, 2, 4) });
            // The pulse is on at time 3 but already off at time 4.
            Assert.Equal(new[] { 0.0, 1, 0 }, new[] { F.Pulse(1, 2, 2), F.Pulse(3, 2, 2), F.Pulse(4, 2, 2) });
            Assert.Equal(new[] { 1.0, 0, 1 }, new[] { F.Pulse_Train(2, 1, 2, 1, 4, 0), F.Pulse_Train(4, 1, 2, 1, 4, 0), F.Pulse_Train(6, 1, 2, 1, 4, 0) });
            // Bound clamps into [1, 2]: 0 becomes 1, 1.5 is kept, and 3 becomes 2.
            Assert.Equal(new[] { 1.0, 1.5, 2 }, new[] { F.Bound(0, 1, 2), F.Bound(1.5, 1, 2), F.Bound(3, 1, 2) });
            Assert.Equal(2.35, F.Round(2.345, 2));
            // 0.1 + 0.2 is not exactly 0.3 in binary, yet the two compare equal. A 0.1 gap is
            // rejected when the third argument is 0.05.
            Assert.True(F.FPEquals(0.1 + 0.2, 0.3));
            Assert.False(F.FPEquals(1, 1.1, 0.05));
        }

        [Fact]
        public void LogicFunctionsOnTheEntitiesOfARunningModel()
        {
            var session = TankSession.NewRelative();
            session.SetVariableValue("Tank", "T1", "Level", 1);
            TankSession.Run(session);
            // The runtime model is taken from run 1 in the session's status dictionary after Run
            // has finished.
            var model = (TankRuntimeModel)session.ModelRunStatusDictionary[1].RuntimeModel;
            var tank = model.Tanks.GetEntity("T1");

            Assert.Equal(2, F.IfThenElse(true, 2, 3));
            Assert.Equal("b", F.IfThenElse(false, "a", "b"));
            Assert.True(F.IsActive(tank));
            // A null entity counts as inactive, and so does a deactivated one.
            Assert.False(F.IsActive(null));
            tank.Deactivate();
            Assert.False(F.IsActive(tank));
            Assert.True(F.IsValid(tank.Level));
            Assert.False(F.IsValid(double.PositiveInfinity));
            Assert.True(F.EntityExists(model.Tanks, "T1"));
            Assert.False(F.EntityExists(model.Tanks, "T9"));
        }

        [Fact]
        public void StatisticsFunctions()
        {
            Assert.Equal(0.5, F.NormalCDF(10, 10, 2), 6);
            // One standard deviation above the mean gives about 0.841345, and one below gives its
            // complement, 1 - 0.841345.
            Assert.Equal(0.841345, F.NormalCDF(12, 10, 2), 4);
            // This value is checked to nine decimals, which tests the precision of the function
            // rather than just its shape.
            Assert.Equal(0.629300019, F.NormalCDF(33, 0, 100), 9);
            Assert.Equal(1 - 0.841345, F.NormalCDF(8, 10, 2), 4);
            // Extreme inputs saturate at 1 and 0, and NaN is passed through.
            Assert.Equal(1, F.NormalCDF(1e300, 10, 2));
            Assert.Equal(0, F.NormalCDF(double.NegativeInfinity, 10, 2));
            Assert.True(double.IsNaN(F.NormalCDF(double.NaN, 10, 2)));
            // At the mean, the density is 1 / (2·sqrt(2π)) ≈ 0.199471 for a standard deviation of
            // 2.
            Assert.Equal(0.199471, F.NormalLikelihood(10, 10, 2), 5);
            // GammaLn(5) = ln(4!) = ln 24.
            Assert.Equal(Math.Log(24), F.GammaLn(5), 9);
        }

        [Fact]
        public void StringFunctions()
        {
            Assert.Equal("a b c", F.Combine("a", "b", "c"));
            // The first argument is the delimiter; Combine joins with spaces and Concatenate joins
            // with nothing.
            Assert.Equal("a-b-c-d", F.CombineWithDelimiter("-", "a", "b", "c", "d"));
            Assert.Equal("ab", F.Concatenate("a", "b"));
            Assert.Equal("3", F.RoundToString(2.6));
        }

        [Fact]
        public void ProjectionFunctions()
        {
            var date = new DateTime(2021, 3, 14);
            Assert.Equal(date, F.SimDate(date));
            Assert.Equal(new[] { 2021.0, 3, 14 }, new[] { F.SimulationYear(date), F.SimulationMonth(date), F.SimulationDay(date) });
            var slices = new[] { new DateTime(2021, 1, 1), new DateTime(2021, 2, 1), new DateTime(2021, 3, 1) };
            // A date that falls within a slice, even mid-month (15 February), maps to that slice's
            // index. Dates before the first entry or after the last entry give -1.
            Assert.Equal(1, F.ModelTimeSlice(slices, "2021-02-01"));
            Assert.Equal(1, F.ModelTimeSlice(slices, "2021-02-15"));
            Assert.Equal(-1, F.ModelTimeSlice(slices, "2020-12-31"));
            Assert.Equal(-1, F.ModelTimeSlice(slices, "2021-03-02"));
        }

        [Fact]
        public void AllocationByPriorityFillsTheHighestFirstAndTheClearingBlockInFull()
        {
            var allocation = new double[3];
            // Supply 10 against three requests of 5 with priorities 3, 2 and 1: the two highest
            // are filled in full and the lowest gets 0.
            MarketAllocation.AllocateByPriority(10, new[] { 5.0, 5, 5 }, new int[3], new[] { 3.0, 2, 1 }, new double[3], allocation);
            Assert.Equal(new[] { 5.0, 5, 0 }, allocation);

            // With 8, the top request still gets 5, the next gets the remaining 3, and the last
            // gets 0. The same output array is overwritten.
            MarketAllocation.AllocateByPriority(8, new[] { 5.0, 5, 5 }, new int[3], new[] { 3.0, 2, 1 }, new double[3], allocation);
            Assert.Equal(new[] { 5.0, 3, 0 }, allocation);
        }

        [Fact]
        public void AMarketClearsWhereDemandMeetsSupply()
        {
            var demand = new double[2];
            var supply = new double[2];
            var fixedPrice = (int)MarketAllocation.DistributionTypes.FixedPrice;
            var price = MarketAllocation.AllocateMarket(new[] { 4.0, 6 }, new[] { fixedPrice, fixedPrice }, new[] { 10.0, 5 }, new double[2], demand,
                new[] { 4.0, 6 }, new[] { fixedPrice, fixedPrice }, new[] { 2.0, 5 }, new double[2], supply);
            // Both sides trade their full quantities of 4 and 6, and the expected clearing price
            // is 5, the value shared by the second entries of both price-like arrays.
            Assert.Equal(5, price);
            Assert.Equal(new[] { 4.0, 6 }, demand);
            Assert.Equal(new[] { 4.0, 6 }, supply);
        }

        [Fact]
        public void NormalDistributionTable()
        {
            Assert.Equal(0.841345, NormalDistribution.CumulativeDensity(12, 10, 2), 4);
            Assert.Equal(0.629300019, NormalDistribution.CumulativeDensity(33, 0, 100), 9);
            // The quantity variants scale a probability by the fourth argument: 0.5 × 8 at the
            // mean, and the upper tail of 0.158655 × 8 one standard deviation above it.
            Assert.Equal(0.5 * 8, NormalDistribution.CumulativeDensityQuantity(10, 10, 2, 8), 6);
            Assert.Equal(0.158655 * 8, NormalDistribution.RemainingDensityQuantity(12, 10, 2, 8), 4);
            Assert.Equal(1, NormalDistribution.CumulativeDensity(double.PositiveInfinity, 10, 2));
            Assert.True(double.IsNaN(NormalDistribution.CumulativeDensity(double.NaN, 10, 2)));
        }
    }
}
