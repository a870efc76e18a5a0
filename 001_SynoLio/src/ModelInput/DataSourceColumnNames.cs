using System;
using SynoLio.Utils;

namespace SynoLio.ModelInput
{
    public enum ColumnMappingType
    {
        Attribute,
        Variable,
        LookupTable,
        DateTime,
        CalendarTime,
        RelativeTime,
        Enabled,
        VarName,
        Values,
        // something of a catchall. Could be Notes or Comments or
        // whatever else format wants to put in here. 
        Other 
    }

    /// <summary>
    /// Names of the columns expected in input tables.
    /// </summary>
    public static class InputColumnNames
    {
        // default column names
        public const string VARIABLES_COLUMN = "Varname";
        public const string VALUES_COLUMN = "Value";
        public const string DATE_TIME_COLUMN = "DateTime";
        public const string ENTITY_TYPE_CELL = "Entity Type";
        public const string RELATIVE_TIME_COLUMN = "Time";
        public const string CALENDAR_TIME_COLUMN = "CalendarTime";
        public const string ENABLED_COLUMN = "Enabled";

        // The normalized column names are lower case with no spaces. This is so that differences in capitalization con be factored out.
        // To use them, simply mash the case (i.e. convert to lower case) and remove the spaces. You will know if all is well.
        public const string NORMALIZED_VARIABLES_COLUMN = "varname";
        public const string NORMALIZED_VALUES_COLUMN = "value";
        public const string NORMALIZED_DATE_TIME_COLUMN = "datetime";
        public const string NORMALIZED_ENTITY_TYPE_CELL = "entity_type";
        public const string NORMALIZED_RELATIVE_TIME_COLUMN = "time";
        public const string NORMALIZED_CALENDAR_TIME_COLUMN = "calendartime";
        public const string NORMALIZED_ENABLED_COLUMN = "enabled";
    }

}
