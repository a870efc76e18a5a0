/*
 * Checks that a scenario result survives the binary file format. A run of two tanks is saved
 * compressed, loaded back, saved again uncompressed and reloaded, and both copies must match the
 * live result's levels, dates and time stamps for each tank. A second test gives the loader a few
 * bytes that are no result and expects an ApplicationException.
 */
using System;
using System.IO;
using System.Linq;
using SynoLio.Results;
using Xunit;

namespace VentityTests.SynoLio
{
    public class ResultFileTests
    {
        [Fact]
        public void SavedResultsLoadBackWithTheSameValuesDatesAndTimeStamps()
        {
            var session = TankSession.NewRelative();
            var tanks = TankSession.Tanks("T1", "North", 1.0, "T2", "South", 2.0);
            tanks.Columns.Add("Time", typeof(double));
            // Only the second tank gets a Time value, and the check further down expects T2's time
            // stamps to start at 2, so this column moves where that entity's series begins.
            tanks.Rows[1]["Time"] = 2.0;
            session.AddInputData(tanks);
            var live = TankSession.Run(session);
            var compressed = Path.GetTempFileName();
            var plain = Path.GetTempFileName();
            live.SaveToFile(compressed);
            ScenarioResultSerializer.SaveToFileBinary(live, plain, false);

            // Each file is read with the same compression flag it was written with, and the loaded
            // copy then overwrites the plain file written just above.
            var loaded = ScenarioResultSerializer.LoadFromFileBinary(compressed, true);
            ScenarioResultSerializer.SaveToFileBinary(loaded, plain, false);
            var reloaded = ScenarioResultSerializer.LoadFromFileBinary(plain, false);

            foreach (var result in new[] { loaded, reloaded })
            {
                foreach (var tank in new[] { "T1", "T2" })
                {
                    Assert.Equal(live.GetResultsForOneVariable("Tank", tank, "Level"), result.GetResultsForOneVariable("Tank", tank, "Level"));
                    Assert.Equal(live.GetDatesForEntity("Tank", tank), result.GetDatesForEntity("Tank", tank));
                    Assert.Equal(live.GetTimeStampsForEntity("Tank", tank), result.GetTimeStampsForEntity("Tank", tank));
                }
            }
            Assert.Equal(new[] { 2.0, 3, 4 }, live.GetTimeStampsForEntity("Tank", "T2").Take(3));
            Assert.Equal(new[] { "T1", "T2" }, reloaded.GetEntityNamesForEntityType("Tank").OrderBy(n => n));
        }

        [Fact]
        public void LoadingAFileThatIsNoResultFails()
        {
            var path = Path.GetTempFileName();
            // A handful of bytes that do not form a result file, so the loader must reject them
            // instead of returning a result.
            File.WriteAllBytes(path, new byte[] { 3, (byte)'0', (byte)'.', (byte)'0', 1 });
            var error = Assert.Throws<ApplicationException>(() => ScenarioResultSerializer.LoadFromFileBinary(path, false));
            Assert.Contains("incompatible", error.Message);
        }
    }
}
