/*
 * Checks how time-series input is mapped onto the model's time slices. It covers the four
 * interpolation kinds, values at fractional steps, clearing series, a series added before any time
 * control exists, and fractional times under a culture that writes decimals with a comma.
 */
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using SynoLio.Variables;
using Xunit;

namespace VentityTests.SynoLio
{
    public class TimeSeriesTests
    {
        private static DataTable Inflows(params double[] timeValue)
        {
            var table = new DataTable("Tank");
            table.Columns.Add("*Name", typeof(string));
            table.Columns.Add("Time", typeof(double));
            table.Columns.Add("Inflow", typeof(double));
            for (var i = 0; i < timeValue.Length; i += 2)
            {
                table.Rows.Add("T1", timeValue[i], timeValue[i + 1]);
            }
            return table;
        }

        private static System.Collections.Generic.Dictionary<DataInterpolationType, double[]> InflowValues(global::SynoLio.Sessions.VentitySession session)
        {
            // Awaits the session's single time-series loading task. For the one Tank entity it
            // returns each interpolation kind's array of Inflow values, with one value per slice.
            var data = session.ModelTimeSeriesDataTasks.Single().Result.MapDataEntitiesByEntityTypeName["Tank"];
            return data.DataEntities.Values.Single().VariableInterpolatedValues[data.VariableNames["Inflow"]];
        }

        [Fact]
        public void DataEntityValuesAreInterpolatedOverTheTimeSlices()
        {
            var session = TankSession.NewRelative();
            session.AddTimeSeriesData(Inflows(1, 2, 3, 6));
            TankSession.Run(session);
            var values = InflowValues(session);

            Assert.Equal(new[] { 2.0, 4, 6 }, values[DataInterpolationType.Straight].Skip(1).Take(3));
            Assert.Equal(new[] { 2.0, 2, 6 }, values[DataInterpolationType.Backwards].Skip(1).Take(3));
            Assert.Equal(new[] { 2.0, 6, 6 }, values[DataInterpolationType.Forwards].Skip(1).Take(3));
            Assert.Equal(2.0, values[DataInterpolationType.Raw][1]);
            Assert.True(double.IsNaN(values[DataInterpolationType.Raw][2]));
        }

        [Fact]
        public void ValuesOnFractionalStepsLandOnTheirSlices()
        {
            var session = new global::SynoLio.Sessions.VentitySession(new GeneratedCode.TankModel.TankModelGlobals());
            // Steps of 0.1 from 0 to 1 make eleven slices, and time 0.8 must land on slice index
            // 8.
            session.SetModelTimeControlRelative(0, 1, 0.1, "Day");
            session.AddTimeSeriesData(Inflows(0.8, 5));
            // The value is checked without running the model, because the series is mapped as soon
            // as it is added to a session that has a time control.
            Assert.Equal(5, InflowValues(session)[DataInterpolationType.Raw][8]);
        }

        [Fact]
        public void ClearedSeriesAreNotUsedAndUnloadableSeriesFailTheRun()
        {
            var session = TankSession.NewRelative();
            session.AddTimeSeriesData(Inflows(1, 2, 3, 6));
            session.ClearTimeSeriesData();
            TankSession.Run(session);
            // The session's first run is keyed 1 in the status dictionary.
            Assert.Empty(session.ModelRunStatusDictionary[1].RuntimeModel.TimeSeriesData);

            var early = new global::SynoLio.Sessions.VentitySession(new GeneratedCode.TankModel.TankModelGlobals());
            // This series is added before any time control exists, and the run must then fail.
            early.AddTimeSeriesData(Inflows(1, 2));
            early.SetModelTimeControlRelative(0, 4, 1, "Day");
            TankSession.AssertRunFails(early);
        }

        [Fact]
        public void FractionalTimesLoadTheSameUnderACommaDecimalCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE decimals are written with a comma, and the time 1.5 must still load as
            // 1.5.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var session = TankSession.NewRelative();
                session.AddTimeSeriesData(Inflows(1.5, 2));
                var entity = session.ModelTimeSeriesDataTasks.Single().Result.MapDataEntitiesByEntityTypeName["Tank"].DataEntities.Values.Single();
                Assert.Equal(new[] { 1.5 }, entity.VariableValues.Single().Item2);
            }
            finally
            {
                // Restores the thread's culture so that later tests on the same thread are
                // unaffected.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
