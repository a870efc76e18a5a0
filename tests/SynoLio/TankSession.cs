/*
 * Shared helpers for the tests. They make a session with a relative daily time control, start a
 * run and poll until the session reports it complete, start a run that is expected to end in the
 * Error status, and build an input table of tanks from name, region and level triples.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Threading;
using GeneratedCode.TankModel;
using SynoLio.Results;
using SynoLio.Sessions;
using Xunit;

namespace VentityTests.SynoLio
{
    /// <summary>
    /// Runs the example tank model through a VentitySession.
    /// </summary>
    public static class TankSession
    {
        public static VentitySession NewRelative(double finalTime = 4)
        {
            var session = new VentitySession(new TankModelGlobals());
            session.SetModelTimeControlRelative(0, finalTime, 1, "Day");
            return session;
        }

        public static ScenarioResult Run(VentitySession session)
        {
            // RunScenario returns a run number, which is then used both to poll for completion and
            // to look up the result.
            var run = session.RunScenario(7);
            var clock = Stopwatch.StartNew();
            while (!session.ModelExecutionIsComplete(run))
            {
                // Polls every 20 ms and fails the test after 30 seconds instead of hanging.
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(30), "run " + run + " did not complete");
                Thread.Sleep(20);
            }
            return session.GetScenarioResult(run);
        }

        public static void AssertRunFails(VentitySession session)
        {
            var run = session.RunScenario(1);
            var status = session.ModelRunStatusDictionary[run];
            // Waits up to 500 polls of 20 ms, about 10 seconds, for the Error status. The status
            // object is fetched once, so the run has to update it in place for this loop to see
            // the change.
            for (var i = 0; i < 500 && status.CurrentStatus != global::SynoLio.ModelRunStatusCodes.Error; i++)
            {
                Thread.Sleep(20);
            }
            Assert.Equal(global::SynoLio.ModelRunStatusCodes.Error, status.CurrentStatus);
            Assert.False(session.ModelExecutionIsComplete(run));
        }

        /// <summary>An input table of tanks: name, region, starting level.</summary>
        public static DataTable Tanks(params object[] nameRegionLevel)
        {
            var table = new DataTable("Tank");
            table.Columns.Add("*Name", typeof(string));
            table.Columns.Add("Region", typeof(string));
            table.Columns.Add("Level", typeof(double));
            // The arguments are read in threes, so their count must be a multiple of three.
            for (var i = 0; i < nameRegionLevel.Length; i += 3)
            {
                table.Rows.Add(nameRegionLevel[i], nameRegionLevel[i + 1], nameRegionLevel[i + 2]);
            }
            return table;
        }
    }
}
