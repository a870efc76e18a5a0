/*
 * Runs the tank model through sessions and checks the stored levels against the stock equation, in
 * which each slice adds the inflow to the level. It covers relative and calendar time controls,
 * month and half-year steps, a session with no time control, and parameter overrides together with
 * their reset.
 */
using System;
using System.Linq;
using Xunit;

namespace VentityTests.SynoLio
{
    public class ScenarioRunTests
    {
        [Fact]
        public void RelativeRunGivesTheStockValuesOfTheEquations()
        {
            var session = TankSession.NewRelative();
            session.SetVariableValue("Tank", "T1", "Level", 5);
            session.SetVariableValue("Tank", "T1", "Inflow", 2);

            var result = TankSession.Run(session);

            // Level 5 plus an inflow of 2 per day gives 5, 7, 9, 11, 13 on time stamps 0 to 4.
            Assert.Equal(new[] { 5.0, 7, 9, 11, 13 }, result.GetResultsForOneVariable("Tank", "T1", "Level").Take(5));
            Assert.Equal(new[] { 0.0, 1, 2, 3, 4 }, result.GetTimeStampsForEntity("Tank", "T1").Take(5));
        }

        [Fact]
        public void CalendarRunGivesTheStockValuesOnTheDates()
        {
            var session = new global::SynoLio.Sessions.VentitySession(new GeneratedCode.TankModel.TankModelGlobals());
            session.SetModelTimeControlCalendar(new DateTime(2020, 1, 1), new DateTime(2020, 1, 4), 1, "Day");
            session.SetVariableValue("Tank", "T1", "Level", 1);
            session.SetVariableValue("Tank", "T1", "Inflow", 3);

            var result = TankSession.Run(session);

            // Starting on the first of January with daily steps, the third saved date is the third
            // of January, and the level there is 1 + 3 + 3 = 7.
            Assert.Equal(new[] { 1.0, 4, 7, 10 }, result.GetResultsForOneVariable("Tank", "T1", "Level").Take(4));
            Assert.Equal(new DateTime(2020, 1, 3), result.GetDatesForEntity("Tank", "T1")[2]);
        }

        [Fact]
        public void CalendarRunsByMonthsAndYearsSaveOnTheirDates()
        {
            var months = new global::SynoLio.Sessions.VentitySession(new GeneratedCode.TankModel.TankModelGlobals());
            months.SetModelTimeControlCalendar(new DateTime(2019, 1, 1), new DateTime(2019, 3, 1), 1, "Month");
            months.SetVariableValue("Tank", "T1", "Level", 1);
            Assert.Equal(new[] { new DateTime(2019, 1, 1), new DateTime(2019, 2, 1), new DateTime(2019, 3, 1) },
                TankSession.Run(months).GetDatesForEntity("Tank", "T1"));

            // Half years from the last day of January come back to it.
            var years = new global::SynoLio.Sessions.VentitySession(new GeneratedCode.TankModel.TankModelGlobals());
            // Only every second date is checked, the ones that fall on whole years.
            years.SetModelTimeControlCalendar(new DateTime(2019, 1, 31), new DateTime(2021, 1, 31), 0.5, "Year");
            years.SetVariableValue("Tank", "T1", "Level", 1);
            var dates = TankSession.Run(years).GetDatesForEntity("Tank", "T1");
            Assert.Equal(new[] { new DateTime(2020, 1, 31), new DateTime(2021, 1, 31) }, new[] { dates[2], dates[4] });
        }

        [Fact]
        public void ARunWithoutATimeControlFails()
        {
            // No time control is ever set on this session, so its run has to end in the Error
            // status.
            TankSession.AssertRunFails(new global::SynoLio.Sessions.VentitySession(new GeneratedCode.TankModel.TankModelGlobals()));
        }

        [Fact]
        public void SetVariableValueChangesTheResultAndResetParametersUndoesIt()
        {
            var session = TankSession.NewRelative();
            session.AddInputData(TankSession.Tanks("T1", "North", 10.0));
            session.SetVariableValue("Tank", "T1", "Inflow", 3);
            // A value set for a Pump entity must not stop the run; only T1's values are checked.
            session.SetVariableValue("Pump", "P1", "Level", 1);
            var changed = TankSession.Run(session);
            session.ResetParameters();
            var reset = TankSession.Run(session);

            // After one step with inflow 3 the level is 10 + 3. After the reset the same step
            // gives 11, so the tank's inflow is back to 1.
            Assert.Equal(13, changed.GetResultsForOneVariable("Tank", "T1", "Level")[1]);
            Assert.Equal(11, reset.GetResultsForOneVariable("Tank", "T1", "Level")[1]);
        }
    }
}
