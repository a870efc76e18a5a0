/*
 * Holds a simulation's numeric and calendar time range, by default step 1 from 0 to 120 and from
 * today to four months later; Clone gives an independent copy of all five values.
 */
using System;

namespace SynoLio.Results
{
    public class TimeStepConfig : ITimeStepConfig, ICloneable
    {
        public double TimeStep { get; set; } = 1.0;
        public double InitialTime { get; set; }
        public double FinalTime { get; set; } = 60 * 2;
        public DateTime InitialCalendarTime { get; set; } = DateTime.Today;
        public DateTime FinalCalendarTime { get; set; }= DateTime.Today.AddMonths(4);

        public object Clone()
        {
            return new TimeStepConfig
            {
                TimeStep = TimeStep,
                InitialTime = InitialTime,
                FinalTime = FinalTime,
                InitialCalendarTime = InitialCalendarTime,
                FinalCalendarTime = FinalCalendarTime
            };
        }
    }
}
