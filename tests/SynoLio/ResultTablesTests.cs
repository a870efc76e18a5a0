/*
 * Checks the tables a scenario result builds from a run of two tanks over times 0 to 2. These are
 * the wide table per entity type, the data set, the diff tables by variable or by entity, the
 * pivot table, row visibility driven by criteria events, and the action log of a model run by
 * hand. All but the last test share the run made by TwoTanks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeneratedCode.TankModel;
using SynoLio;
using SynoLio.Model;
using SynoLio.Results;
using Xunit;

namespace VentityTests.SynoLio
{
    public class ResultTablesTests
    {
        /// <summary>
        /// T1 starts at level 1 and T2 at 5, and the final time 2 gives slices 0, 1 and 2. The
        /// assertions below expect T2's level to rise by 1 per slice: 5, 6, 7.
        /// </summary>
        private static ScenarioResult TwoTanks()
        {
            var session = TankSession.NewRelative(2);
            session.AddInputData(TankSession.Tanks("T1", "North", 1.0, "T2", "South", 5.0));
            return TankSession.Run(session);
        }

        [Fact]
        public void WideTablesHoldARowPerEntityAndSlice()
        {
            var result = TwoTanks();
            var table = result.DataReport.CreateNewTable("Tank");
            Assert.Equal(new[] { "DateTime", "EntityName", "Run", "Name", "Region", "Level", "Inflow" },
                table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            // T2 starts at 5, so one slice later its level is 6. The filter uses DataTable
            // expression syntax and compares DateTime as a number.
            Assert.Equal(6.0, table.Select("EntityName = 'T2' AND DateTime = 1")[0]["Level"]);

            result.LoadDataSet();
            var dataSet = result.GetDataSet();
            // Ordinal sorting puts the capital T of Tank before the lowercase m of model.
            Assert.Equal(new[] { "Tank", "model" }, dataSet.Tables.Cast<System.Data.DataTable>().Select(t => t.TableName).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void DiffTablesGiveEachCallerItsOwnColumnsOrEntity()
        {
            var report = TwoTanks().DataReport;
            // Naming a variable gives that variable's column after the key columns. Naming an
            // entity instead keeps only that entity's rows, and an unknown entity type yields
            // null.
            var level = report.GetScenarioDiffDataTable("Tank", "Level", null, null, "s").Result;
            Assert.Equal(new[] { "DateTime", "Run", "EntityName", "Level" }, level.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            var t2 = report.GetScenarioDiffDataTable("Tank", null, null, "T2", "s").Result;
            Assert.Equal(new[] { "T2" }, t2.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["EntityName"]).Distinct());
            Assert.Null(report.GetScenarioDiffDataTable("Pump", null, null, null, "s").Result);
        }

        [Fact]
        public void ThePivotTableHoldsARowPerFieldAndSlice()
        {
            var result = TwoTanks();
            // The pivot holds every field value as a string, so levels compare as "5", "6", "7"
            // and the Region attribute compares as "South".
            var pivot = result.DataReport.GetPivotTable().Result;
            var rows = pivot.Select("EntityName = 'T2' AND FieldName = 'Level'");
            Assert.Equal(new[] { "5", "6", "7" }, rows.Take(3).Select(r => (string)r["FieldValue"]));
            Assert.Equal("South", pivot.Select("EntityName = 'T2' AND FieldName = 'Region'")[0]["FieldValue"]);
        }

        [Fact]
        public void VisibilityCriteriaLeaveTheTrackedRows()
        {
            var result = TwoTanks();
            var criteria = new DataVisibilityCriteria();
            // The criteria object only raises CriteriaChanged. This handler passes each change on
            // to the result's model data, so without it the filters below would not reach the
            // tables.
            criteria.CriteriaChanged += (sender, args) => result.ModelData.ApplyCriteria(sender, args);

            criteria.IgnoreAttributeValue("Tank", "Region", "South");
            // With true as its second argument, the table keeps only rows visible under the
            // current criteria. Ignoring South drops T2, and tracking South again brings both
            // tanks back.
            Assert.Equal(new[] { "T1" }, result.DataReport.CreateNewTable("Tank", true).Rows.Cast<System.Data.DataRow>().Select(r => (string)r["EntityName"]).Distinct());
            criteria.TrackAttributeValue("Tank", "Region", "South");
            Assert.Equal(2, result.DataReport.CreateNewTable("Tank", true).Rows.Cast<System.Data.DataRow>().Select(r => r["EntityName"]).Distinct().Count());

            // Untracking the scenario by its name hides the whole result, not just some rows.
            criteria.SetScenarioTracked(result.ScenarioName, false);
            Assert.False(result.ModelData.ScenarioIsVisible);
        }

        [Fact]
        public void ActionInvocationsAreLoggedWhenLoggingIsOn()
        {
            // The model is built and run without a session. The runtime context takes its entity
            // type indexes from the globals. The time control, empty input and time-series lists,
            // run config and time slices are all set before RunTheModel.
            var globals = new TankModelGlobals();
            var context = new RuntimeContext { EntityTypeIndexes = globals.EntityTypeIndices };
            context.InitializeFromEntityTypeInformation(globals);
            var timeControl = new TimeControl("Day", 0, 2, 1);
            var model = globals.NewRuntimeModel(context, null, "logged", null, "owner", DateTime.Now, timeControl, 1, null);
            model.ActionLoggingEnabled = true;
            model.RuntimeInputData = new List<IModelInputData>();
            model.TimeSeriesData = new List<IModelTimeSeriesData>();
            model.ApplyTimeControlToModel(timeControl);
            model.ActiveRunConfig = new ModelRunConfig { InitialTime = 0, FinalTime = 2, UnitOfTime = "Day" };
            model.FindDataTimeSlices();
            model.RunTheModel();
            var modelEntity = ((TankRuntimeModel)model).ModelEntity;
            // One extra invocation is logged after the run. The log's first row is Start, so this
            // one becomes the second row, whose parent type is the model entity's type.
            model.ActionLogAddInvocation(modelEntity, modelEntity, "Fill", "Create");

            var log = new ScenarioResult(model).DataReport.GetActionLogDataTable();

            Assert.Equal(new[] { "Start", "Fill" }, log.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["ActionName"]));
            Assert.Equal("model", log.Rows[1]["ParentEntityType"]);
        }
    }
}
