/*
 * One save-list entry: entity and field names, an enabled flag, a final-time flag, and optional
 * start, end and interval times.
 */
using System;
using SynoLio.Utils;
using SynoLio.Results;

namespace SynoLio
{
    public interface IModelSaveListItem : ICloneable
    {
        bool Enabled { get; set; }
        string FullFieldName { get; }
        string EntityName { get; set; }
        string FieldName { get; set; }
        bool FinalTime { get; set; }
        int? StartTime { get; set; }
        int? EndTime { get; set; }
        int? Interval { get; set; }
    }
}
