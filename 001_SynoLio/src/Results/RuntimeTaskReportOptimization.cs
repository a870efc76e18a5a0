/*
 * Holds the report of an optimization run. InitOptimizationParams builds one column per
 * optimization parameter followed by one per payoff element, filling FieldInfos, Times and
 * CalendarTimes at the same index, and PayoffNameStartIndex marks where the payoff columns begin.
 * CreateNewRecord then adds one Record per iteration to Records, and also to ImprRecords when the
 * iteration is flagged as an improvement.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using SynoLio.Entity;
using SynoLio.VLogger;
using SynoLio.Model;

namespace SynoLio.Results
{
    public class RuntimeTaskReportOptimization : RuntimeTaskReportBase
    {
        public FieldInfo[] FieldInfos
        {
            get;
            set;
        }
        public List<Record> Records = new List<Record>();
        public List<Record> ImprRecords = new List<Record>();
        public int PayoffNameStartIndex
        {
            get;
            set;
        }

        public double[] Times
        {
            get; set;
        }

        public DateTime[] CalendarTimes
        {
            get; set;
        }

        public bool UsingCalendarTime
        {
            get;
            set;
        }
        public void InitOptimizationParams(OptimizationParameterInfo[] optimizationParameters, PayoffInfo[] payoffElements)
        {
            // All three arrays have length parameters plus payoffs and share indexes; for example,
            // 3 parameters and 2 payoffs give length 5, with payoffs at 4 and 5 counted from 1,
            // that is indexes 3 and 4. Calling this again replaces all three arrays.
            this.FieldInfos = new FieldInfo[optimizationParameters.Count() + payoffElements.Count()];
            this.Times = new System.Double[optimizationParameters.Count() + payoffElements.Count()];
            this.CalendarTimes = new System.DateTime[optimizationParameters.Count() + payoffElements.Count()];
            int index = 0;
            foreach (var optimParam in optimizationParameters)
            {
                // For singular entries DisplayName joins the entity type and the variable with a
                // dot; otherwise it joins the entity key and the variable.
                this.FieldInfos[index] = new FieldInfo()
                {
                    EntityName = optimParam.EntityKey,
                    EntityType = optimParam.EntityType,
                    VariableName = optimParam.Variable,
                    DisplayName = (optimParam.IsSingular ? optimParam.EntityType : optimParam.EntityKey) + "." + optimParam.Variable
                };
                this.Times[index] = optimParam.Time;
                this.CalendarTimes[index] = optimParam.CalendarTime;
                index++;
            }
            // At this point index equals the number of parameters, so it is the first payoff
            // column; with no parameters it is 0.
            this.PayoffNameStartIndex = index;
            foreach (var payoff in payoffElements)
            {
                this.FieldInfos[index] = new FieldInfo()
                {
                    EntityName = payoff.EntityKey,
                    EntityType = payoff.EntityType,
                    VariableName = payoff.Variable,
                    DisplayName = (payoff.IsSingular ? payoff.EntityType : payoff.EntityKey) + "." + payoff.Variable
                };
                this.Times[index] = payoff.Time;
                this.CalendarTimes[index] = payoff.CalendarTime;
                index++;
            }
        }
        public void CreateNewRecord(int iteration, double payoff, bool improvement, double[] fieldValues, int seed)
        {
            var record = new Record()
            {
                Iteration = iteration,
                Payoff = payoff,
                IsImprovement = improvement,
                FieldValues = fieldValues,
                Seed=seed
            };
            // Every record goes into Records. An improvement also goes into ImprRecords as the
            // same object, so a change to it shows in both lists. The fieldValues array is stored
            // by reference, not copied.
            Records.Add(record);
            if (improvement)
                ImprRecords.Add(record);
        }
        public class Record
        {
            public int Iteration
            {
                get; set;
            }
            public bool IsImprovement
            {
                get; set;
            }
            public double Payoff
            {
                get; set;
            }
            public double[] FieldValues
            {
                get; set;
            }
            public int Seed
            {
                get; set;
            }

            /// <summary>
            /// Because the constructor is internal, records are created only inside this assembly,
            /// for example by CreateNewRecord.
            /// </summary>
            internal Record()
            {
            }
        }

        public class FieldInfo
        {
            public string EntityType;
            public string EntityName;
            public string VariableName;
            public string DisplayName;
        }
    }
}
