/*
 * Checks the sensitivity report's files. One report filled in memory is saved by the serializer.
 * Another is streamed record by record into a file that already held a report, and both files must
 * read back with the same name, id, infos and records. A second test writes tidy CSV files, one
 * per entity type, with a row per run, entity and save time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SynoLio.Results;
using Xunit;
using Sens = SynoLio.Sensitivity;

namespace VentityTests.SynoLio
{
    public class SensitivityReportTests
    {
        private static RuntimeTaskReportSensitivity NewReport()
        {
            // There are two time stamps, 0 and 1, and both are saved, so each record carries two
            // values per saved field.
            var report = new RuntimeTaskReportSensitivity { Name = "sens", TimeStamp = new[] { 0.0, 1 }, SaveTimeStamps = new[] { 0.0, 1 } };
            // One parameter, the Inflow of T1, and one saved field, the Level of T1; the loaded
            // infos are checked against these names.
            report.InitParams(new[] { new SensitivityParameterInfo(new SensitivityParameter { EntityType = "Tank", EntityID = "T1", Variable = "Inflow" }, new ModelSensitivityConfig("sens")) },
                new[] { new SensitivitySaveListInfo("Tank", "T1", "Tank.Level", "Level", false) });
            return report;
        }

        [Fact]
        public void TheReportIsWrittenToItsBinaryFileAndReadBack()
        {
            var report = NewReport();
            // The arguments are the iteration, the parameter values, one value array per saved
            // field, then two more numbers. The first of these comes back as NoiseSeed, which is
            // 13 for the second record.
            report.CreateNewRecord(1, new[] { 2.0 }, new[] { new[] { 5.0, 7 } }, 11, 12);
            report.CreateNewRecord(2, new[] { 3.0 }, new[] { new[] { 5.0, 8 } }, 13, 14);
            var saved = Path.GetTempFileName();
            RuntimeTaskReportSensitivitySerializer.SaveToFile(report, saved, true);

            // The path already holds an earlier report's file, which the new one replaces.
            var streamed = Path.GetTempFileName();
            RuntimeTaskReportSensitivitySerializer.SaveToFile(NewReport(), streamed, true);
            // Streaming goes in order: open the file, write the metadata, append the records, then
            // close.
            report.CreateOutputFile(streamed);
            report.AddReportMetaDataToBinaryFile(report.Name, streamed, report.UniqueID, report.FieldInfos, report.ParamInfos, 0, 1, 1, true,
                report.TimeStamp, null, null, default, default, default, 0, 1, 1, report.SaveTimeStamps, default, default, default, null, null);
            report.AddRecordToBinaryFile(report.Records[0]);
            // The second record is appended from its raw parts rather than a record object, which
            // gives the same content as the saved report's second record.
            report.AddRecordToBinaryFile(2, new[] { 3.0 }, new[] { new[] { 5.0, 8 } });
            report.CloseOutputFile();

            foreach (var loaded in new[] { RuntimeTaskReportSensitivitySerializer.LoadFromFile(saved), RuntimeTaskReportSensitivitySerializer.LoadFromFile(streamed) })
            {
                Assert.Equal("sens", loaded.Name);
                Assert.Equal(report.UniqueID, loaded.UniqueID);
                Assert.Equal("Level", loaded.FieldInfos.Single().VariableName);
                Assert.Equal("Inflow", loaded.ParamInfos.Single().VariableName);
                Assert.Equal(new[] { 1, 2 }, loaded.Records.Select(r => r.Iteration));
                Assert.Equal(new[] { 5.0, 8 }, loaded.Records[1].Values[0]);
                Assert.Equal(new[] { 3.0 }, loaded.Records[1].Parameters);
            }
            Assert.Equal(13, RuntimeTaskReportSensitivitySerializer.LoadFromFile(saved).Records[1].NoiseSeed);
            // The Sens serializer reads the same file and finds both records.
            Assert.Equal(2, Sens.RuntimeTaskReportSensitivitySerializer.LoadFromFile(saved).Records.Count);
        }

        [Fact]
        public void TidyCsvFilesHoldARowPerRunEntityAndSaveTime()
        {
            var report = NewReport();
            // The type name has an underscore. The CSV header line shows it as a space (#Water
            // Tank#), while the file name keeps the underscore.
            var type = new Sens.SensitivityEntityType("Water_Tank") { Parameters = new HashSet<string> { "Inflow" }, Fields = new HashSet<string> { "Level" } };
            var entity = new Sens.SensitivityEntity("T1");
            entity.Parameters["Inflow"] = 2;
            entity.Fields["Level"] = new[] { 5.0, 7 };
            type.Entities["T1"] = entity;
            var types = new Dictionary<string, Sens.SensitivityEntityType> { { "Water_Tank", type } };
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);

            // The CSV name comes from the given path: run.vsrp yields run_Water_Tank.csv beside
            // it. The writers stay open between calls, so the second run's rows are appended to
            // the same file.
            report.AddDataToTidyCsvFiles(types, Path.Combine(folder, "run.vsrp"), 1);
            entity.Fields["Level"] = new[] { 5.0, 9 };
            report.AddDataToTidyCsvFiles(types, Path.Combine(folder, "run.vsrp"), 2);
            // The file is only read after the writers are closed.
            report.CloseTidyCsvWriters();

            // Each row holds the run number, the save time, the entity id, the parameter value,
            // then the field value at that time. Run 2 therefore differs only in its last level,
            // 9.
            Assert.Equal(new[] { "#Water Tank#", "Run,DateTime,Entity ID,Inflow,Level", "1,0,T1,2,5", "1,1,T1,2,7", "2,0,T1,2,5", "2,1,T1,2,9" },
                File.ReadAllLines(Path.Combine(folder, "run_Water_Tank.csv")));
        }
    }
}
