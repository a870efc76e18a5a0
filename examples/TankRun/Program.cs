// Runs the example tank model through a VentitySession and prints a tank's level over time.
using System;
using System.IO;
using System.Threading;
using GeneratedCode.TankModel;
using SynoLio.Sessions;

namespace TankRun
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var session = new VentitySession(new TankModelGlobals());
            session.SetModelTimeControlRelative(0, 10, 1, "Day");
            session.SetVariableValue("Tank", "T1", "Level", 5);
            session.SetVariableValue("Tank", "T1", "Inflow", 2);

            var run = session.RunScenario(42);
            while (!session.ModelExecutionIsComplete(run))
            {
                Thread.Sleep(50);
            }

            var result = session.GetScenarioResult(run);
            var times = result.GetTimeStampsForEntity("Tank", "T1");
            var levels = result.GetResultsForOneVariable("Tank", "T1", "Level");
            for (var i = 0; i < times.Length; i++)
            {
                Console.WriteLine($"Time {times[i]}: Level {levels[i]}");
            }

            var path = Path.Combine(args.Length > 0 ? args[0] : Path.GetTempPath(), "TankRun.vsr");
            session.SaveResultToFile(run, path);
            Console.WriteLine("Saved " + path);
            return 0;
        }
    }
}
