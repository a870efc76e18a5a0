/*
 * Describes the variables a sensitivity run touches: a shared base with entity type, key, variable
 * and time, a save-list entry recorded around a run, and a parameter entry that carries its own
 * distribution and sample state.
 */
using System;

namespace SynoLio.Sensitivity
{
    public class SensBaseInfo
    {
        public string EntityType;
        public string EntityKey;
        public string DisplayName;
        public string VariableName;
        public int? VariableIndex;
        public double Time { get; set; }
        public DateTime CalendarTime { get; set; }
        public bool IsSingular { get; set; }
    }
    /// <summary>
    /// SaveList element. This data is recorded before and after Run
    /// </summary>
    public class SensitivitySaveListInfo : SensBaseInfo
    {
        public SensitivitySaveListInfo(string edType, string edKey, string displayName, string varName, bool singular)
        {
            EntityKey = edKey;
            EntityType = edType;
            DisplayName = displayName;
            VariableName = varName;
            IsSingular = singular;
        }
    }

    /// <summary>
    /// Sensitivity parameter info. used when Run
    /// </summary>
    public class SensitivityParameterInfo : SensBaseInfo
    {
        public ISensitivityDistribution Distribution { get; set; }
        public double[] Samples { get; set; }
        public int SampleIndex { get; set; }
        public bool IsDone { get; set; }

        public SensitivityParameterInfo(ISensitivityParameter p,
            IModelSensitivityConfig sens) : this(p, sens, 0, null)
        {
        }

        public SensitivityParameterInfo(ISensitivityParameter p, IModelSensitivityConfig sens, double? time, DateTime? calendarTime)
        {
            // Clones the distribution so that sampling and edits on this info leave the source
            // parameter's distribution untouched; for the distributions shown, Clone copies the
            // Params array.
            Distribution = (ISensitivityDistribution)p.Distribution.Clone();
            EntityType = p.NormalizedEntityType;
            EntityKey = p.EntityID;
            VariableName = p.Variable;
            // The two-argument constructor passes time 0 and no calendar time, which becomes
            // DateTime.MinValue.
            Time = time ?? 0;
            CalendarTime = calendarTime ?? DateTime.MinValue;
        }

        public override string ToString()
        {
            // A null Distribution gives empty brackets, e.g. VAR[x]DIST[].
            return "VAR[" + VariableName + "]DIST[" + Distribution?.ToString() + "]";
        }
    }
}
