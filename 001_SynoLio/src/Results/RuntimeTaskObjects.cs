using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using SynoLio.Results;

namespace SynoLio.Results
{
    /// <summary>
    /// Model run specification: Saved after model executed.
    /// </summary>
    public class SensitivityParameterInfo : SensBaseInfo
    {
        /// <summary>
        /// Var[j] value to add for next model run.
        /// </summary>
        public ISensitivityDistribution Distribution { get; set; }

        /// <summary>
        /// Runtime optimzation of multiple sampling variates into 1 (per simulation).
        /// </summary>
        public double[] Samples { get; set; }

        /// <summary>
        /// Runtime optimzation of multiple sampling variates.
        /// </summary>
        public int SampleIndex { get; set; }

        /// <summary>
        /// Runtime optimzation of multiple sampling variates.
        /// </summary>
        public bool IsDone { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SensitivityParameterInfo(ISensitivityParameter p, IModelSensitivityConfig sens)
            : this(p, sens, 0, null)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SensitivityParameterInfo(ISensitivityParameter p, IModelSensitivityConfig sens, double? time, DateTime? calendarTime)
        {
            
            // p.Distribution must be set. The info keeps a Clone rather than sharing the
            // configured parameter's distribution object.
            Distribution = (ISensitivityDistribution)p.Distribution.Clone();
            // The normalized form is stored, e.g. "MGT_Event" rather than "MGT Event". InitParams
            // copies it into FieldInfo.EntityType.
            EntityType = p.NormalizedEntityType;
            EntityKey = p.EntityID;
            VariableName = p.Variable;
            // No time gives 0, the same value the shorter constructor passes.
            Time = time.GetValueOrDefault();
            // DateTime.MinValue stands for "no calendar time".
            CalendarTime = calendarTime ?? System.DateTime.MinValue;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // For example, variable "CO2" with no distribution gives "VAR[CO2]DIST[]".
            return "VAR[" + VariableName + "]DIST[" + (Distribution == null ? "" : Distribution.ToString()) + "]";
        }
    }

    /// <summary>
    /// Save-list specification.
    /// </summary>
    public class SensitivitySaveListInfo : SensBaseInfo
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SensitivitySaveListInfo(String edType, String edKey, string displayName, String varName, bool singular)
        {
            this.EntityKey = edKey;
            this.EntityType = edType;
            this.DisplayName = displayName;
            this.VariableName = varName;
            // When false, one time may hold several saves, which HasSaveTimes keeps track of.
            this.IsSingular = singular;
        }
    }

    /// <summary>
    /// Base class for SensitivitySaveListInfo, SensitivityParameterInfo
    /// </summary>
    public class SensBaseInfo
    {
        /// <summary>
        /// Model runtime time.
        /// </summary>
        public double Time { get; set; }

        /// <summary>
        /// DateTime.MinValue when a parameter info is built without a calendar time.
        /// </summary>
        public DateTime CalendarTime { get; set; }

        public string EntityType;

        /// <summary>
        /// E.g. eid
        /// </summary>
        public string EntityKey;

        public bool IsSingular { get; set; }

        public string DisplayName;

        public string VariableName;

        public int? VariableIndex = null;
    }
}
