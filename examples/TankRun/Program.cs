// Runs the example tank model through a VentitySession, prints a tank's level over time, saves the
// result beside the model file, then reads it back through the batch API (VentitySingle).
using System;
using System.IO;
using System.Threading;
using GeneratedCode.TankModel;
using SynoLio.Sessions;
using VentityAPI;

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

            // The model file is the compiled model; its results are the .vsr files beside it.
            var modelFile = typeof(TankModelGlobals).Assembly.Location;
            var modelFolder = Path.GetDirectoryName(modelFile);
            session.SaveResultToFile(run, Path.Combine(modelFolder, "TankRun.vsr"));

            var api = new VentitySingle();
            var id = api.StartNewSession();
            api.LoadModel(id, modelFile);
            api.RunModel(id);
            Console.WriteLine("Results: " + string.Join(", ", api.GetResultNames(id)));
            Console.WriteLine("T1 Level: " + string.Join(" ", api.GetResultsOneVariable(id, "TankRun", "Tank", "T1", "Level")));
            foreach (var values in api.GetResultsForVariableAllEntities(id, "TankRun", "Tank", "Inflow"))
            {
                Console.WriteLine("Inflow of a tank: " + string.Join(" ", values));
            }

            var csv = Path.Combine(args.Length > 0 ? args[0] : Path.GetTempPath(), "TankRun.csv");
            api.ExportResultAs(id, "TankRun", csv, "csv");
            Console.WriteLine("Exported " + csv);
            return 0;
        }
    }
}
