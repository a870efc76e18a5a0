/*
 * Checks the VentitySingle API from end to end. A copy of the tank model assembly and one saved
 * run are placed in a fresh folder, and the model is loaded into an API session. The API then
 * lists and serves result names, entity types, entities, variables and values from the folder's
 * result files, and saves and exports results. Failures are reported through return codes and the
 * last error text.
 */
using System.IO;
using System.Linq;
using GeneratedCode.TankModel;
using MiniExcelLibs;
using VentityAPI;
using VentityTests.SynoLio;
using Xunit;

namespace VentityTests.VentityAPI
{
    public class VentitySingleTests
    {
        /// <summary>A copy of the example's model file in a folder of its own, with one saved run.</summary>
        private static (VentitySingle api, int session, string folder) LoadedModelWithARun()
        {
            // A fresh folder per test keeps each model copy and its result files apart, since the
            // API serves the results found in the model's folder.
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            var modelFile = Path.Combine(folder, "TankModel.dll");
            File.Copy(typeof(TankModelGlobals).Assembly.Location, modelFile);
            var session = TankSession.NewRelative(2);
            session.AddInputData(TankSession.Tanks("T1", "North", 1.0, "T2", "South", 5.0));
            TankSession.Run(session);
            // Saves run 1, the session's first run, as Base.vsr, which the API then lists as the
            // result named Base.
            session.SaveResultToFile(1, Path.Combine(folder, "Base.vsr"));

            var api = new VentitySingle();
            var id = api.StartNewSession();
            // LoadModel returns 1 on success; the checks on bad files below show it returns 0 on
            // failure.
            Assert.Equal(1, api.LoadModel(id, modelFile));
            return (api, id, folder);
        }

        [Fact]
        public void SessionsGetIdsThatAreNeverReused()
        {
            var api = new VentitySingle();
            var first = api.StartNewSession();
            var second = api.StartNewSession();
            // Ending the first session must not free its id, so the third id still differs from
            // both earlier ones.
            api.EndSession(first);
            var third = api.StartNewSession();

            Assert.True(first >= 0);
            Assert.Equal(3, new[] { first, second, third }.Distinct().Count());
            // An ended session answers null.
            Assert.Null(api.GetResultNames(first));
        }

        [Fact]
        public void AModelFileIsLoadedAndPreparedWithoutRunning()
        {
            var (api, id, folder) = LoadedModelWithARun();
            Assert.Equal("TankModel", api.MyModelDocument.ModelObj.Name);
            Assert.Equal(Path.GetFullPath(folder), api.MyModelDocument.ModelObj.Folder);

            // RunModel returns 0, yet no run is recorded in the checker's session. Loading only
            // prepares the checker with the model's globals and entity types.
            Assert.Equal(0, api.RunModel(id));
            var checker = api.MyModelDocument.ModelObj.MyModelChecker;
            Assert.IsType<TankModelGlobals>(checker.Globals);
            Assert.Empty(checker.Session.ModelRunStatusDictionary);
            Assert.Contains("Tank", checker.Session.EntityTypeInfoDictionary.Keys);

            var noModel = Path.Combine(folder, "notes.dll");
            File.WriteAllText(noModel, "not a model");
            // A missing file, a file that is no assembly and an assembly with no model all return
            // 0, and the earlier checker stays in place.
            Assert.Equal(0, api.LoadModel(id, Path.Combine(folder, "missing.dll")));
            Assert.Equal(0, api.LoadModel(id, noModel));
            Assert.Equal(0, api.LoadModel(id, typeof(global::JalsaRio.StringUtils).Assembly.Location));
            Assert.Same(checker, api.MyModelDocument.ModelObj.MyModelChecker);
        }

        [Fact]
        public void ResultsOfTheModelFolderAreServedByName()
        {
            var (api, id, _) = LoadedModelWithARun();

            Assert.Equal(new[] { "Base" }, api.GetResultNames(id));
            Assert.Equal(new[] { "Tank", "model" }, api.GetEntityTypeNames(id, "Base").OrderBy(n => n, System.StringComparer.Ordinal));
            Assert.Equal(new[] { "T1", "T2" }, api.GetEntityNamesForEntityType(id, "Base", "Tank").OrderBy(n => n));
            // Variable names keep the model's order, Level before Inflow, without any sorting.
            Assert.Equal(new[] { "Level", "Inflow" }, api.GetVariableNamesForEntityType(id, "Base", "Tank"));
            Assert.Equal(new[] { 5.0, 6, 7 }, api.GetResultsOneVariable(id, "Base", "Tank", "T2", "Level").Take(3));
            var all = api.GetResultsForVariableAllEntities(id, "Base", "Tank", "Level");
            // The first value of each entity's series is its starting level, 1 for T1 and 5 for
            // T2. The entity order is not fixed, so the values are sorted before comparing.
            Assert.Equal(new[] { 1.0, 5 }, all.Select(values => values[0]).OrderBy(v => v));

            Assert.Null(api.GetResultsOneVariable(id, "Base", "Pump", "T1", "Level"));
            // Each failed lookup returns null and leaves a message naming what was not found.
            Assert.Contains("type 'Pump'", api.GetLastError());
            Assert.Null(api.GetResultsOneVariable(id, "Base", "Tank", "T9", "Level"));
            Assert.Contains("entity ID 'T9'", api.GetLastError());
            Assert.Null(api.GetResultsForVariableAllEntities(id, "Base", "Tank", "Depth"));
            Assert.Contains("var Depth", api.GetLastError());
            // An unknown result name gives null but leaves the last error unchanged, so it still
            // names Depth.
            Assert.Null(api.GetResultsOneVariable(id, "Other", "Tank", "T1", "Level"));
            Assert.Contains("var Depth", api.GetLastError());
        }

        [Fact]
        public void AResultSavedUnderANewNameIsServedToo()
        {
            var (api, id, folder) = LoadedModelWithARun();
            // SaveResultAs returns 0 on success and -1 for an unknown result name. The new file in
            // the model folder is listed under its file name without the extension.
            Assert.Equal(0, api.SaveResultAs(id, "Base", Path.Combine(folder, "Copy.vsr")));
            Assert.Equal(new[] { "Base", "Copy" }, api.GetResultNames(id));
            Assert.Equal(api.GetResultsOneVariable(id, "Base", "Tank", "T1", "Level"), api.GetResultsOneVariable(id, "Copy", "Tank", "T1", "Level"));
            Assert.Equal(-1, api.SaveResultAs(id, "Missing", Path.Combine(folder, "None.vsr")));
        }

        [Fact]
        public void ResultsAreExportedAsCsvAndXlsx()
        {
            var (api, id, folder) = LoadedModelWithARun();
            var csv = Path.Combine(folder, "Base.csv");
            var xlsx = Path.Combine(folder, "Base.xlsx");

            Assert.Equal(0, api.ExportResultAs(id, "Base", csv, "csv"));
            Assert.Equal(0, api.ExportResultAs(id, "Base", xlsx, "xlsx"));
            // Only csv and xlsx are accepted; any other format returns -1 with a fixed message.
            Assert.Equal(-1, api.ExportResultAs(id, "Base", Path.Combine(folder, "Base.pdf"), "pdf"));
            Assert.Equal("Exported format not supported", api.GetLastError());

            var lines = File.ReadAllLines(csv);
            Assert.Contains("#Tank#", lines);
            Assert.Contains("DateTime,EntityName,Run,Name,Region,Level,Inflow", lines);
            // Each tank and time gets its own line after the #Tank# header and the column line. T2
            // at time 1 shows level 6 and inflow 1.
            Assert.Contains("1,T2,Name,T2,South,6,1", lines);
            Assert.Contains("Tank", MiniExcel.GetSheetNames(xlsx));
            var row = MiniExcel.Query(xlsx, true, "Tank").Cast<System.Collections.Generic.IDictionary<string, object>>()
                .Single(r => (string)r["EntityName"] == "T2" && System.Convert.ToDouble(r["DateTime"]) == 1);
            Assert.Equal(6.0, System.Convert.ToDouble(row["Level"]));
        }
    }
}
