/*
 * Reads worksheets of the spreadsheet model and turns them into entity data: it works out the
 * sheet layout from its header row or first column, finds where the built-in and key fields sit,
 * builds entity names from key values, reads cell values and times, and converts time text into
 * numbers aligned to the model run's unit of time. ReadFirstRow sorts the header row into flags
 * and cells, and those flags feed the SearchFor* layout tests. The tabular tests gather key
 * attributes through AddField, FindKeyColumns or FindKeyRows map those attributes to positions,
 * and FindEntityName reads the key values at those positions. The nameCounter dictionary passed in
 * by the caller is the only state shared across calls, and GetUniqueNameForInstanceOf updates it.
 * Problems found while reading are written as timestamped warnings to the DataLoading channel
 * rather than thrown.
 */
using DevExpress.XtraSpreadsheet.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using VentityGlobals.CommonModelStructure;
using JalsaRio;

namespace VentityGlobals.Excel
{
    /// <summary>
    /// Stateless helpers: apart from its constants it has no fields, so every result depends only
    /// on the arguments and on the caller's nameCounter.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Header texts that mark the built-in columns. Matches against these are made
        /// case-insensitive after trimming, so "varname" or " VARNAME " in a header cell also
        /// count.
        /// </summary>
        public const string VARIABLES_COLUMN = "Varname";
        public const string VALUES_COLUMN = "Value";
        public const string DATE_TIME_COLUMN = "DateTime";
        public const string ENTITY_TYPE_CELL = "Entity Type";
        public const string RELATIVE_TIME_COLUMN = "Time";
        public const string CALENDAR_TIME_COLUMN = "CalendarTime";
        public const string ENABLED_COLUMN = "Enabled";

        /// <summary>
        /// Lower-case counterparts of the header names above, with the entity type cell written
        /// with an underscore; none of the methods in this class compare against them.
        /// </summary>
        public const string NORMALIZED_VARIABLES_COLUMN = "varname";
        public const string NORMALIZED_VALUES_COLUMN = "value";
        public const string NORMALIZED_DATE_TIME_COLUMN = "datetime";
        public const string NORMALIZED_ENTITY_TYPE_CELL = "entity_type";
        public const string NORMALIZED_RELATIVE_TIME_COLUMN = "time";
        public const string NORMALIZED_CALENDAR_TIME_COLUMN = "calendartime";
        public const string NORMALIZED_ENABLED_COLUMN = "enabled";

        /// <summary>
        /// Takes the entity type from the sheet name: the text before the first underscore,
        /// lower-cased with the current culture. For example "Pump_2" gives "pump", and a name with
        /// no underscore is lower-cased whole.
        /// </summary>
        public static string FindEntityTypeName(Worksheet sheet)
        {
            string sheetName = sheet.Name;
            string entityTypeName = sheetName;

            if (sheetName.Contains("_"))
            {
                entityTypeName = (sheetName.Substring(0, sheetName.IndexOf("_", 0, StringComparison.Ordinal)));
            }

            return entityTypeName.ToLower();
        }

        /// <summary>
        /// Turns a cell into text, testing in order: boolean, number, formula, text. A formula that
        /// yields a number is caught by the numeric branch first, so the formula branch only sees
        /// non-numeric results. An empty cell or any other kind of value returns "". Numbers use
        /// the invariant culture, so 2.5 always becomes "2.5" whatever the machine's culture is.
        /// </summary>
        public static string ReadCellValue(Cell cell)
        {
            string value = "";
            if (cell.Value.IsBoolean)
            {
                // Gives "True" or "False", which IsEnabledEntity-style checks compare
                // case-insensitively.
                value = cell.Value.BooleanValue.ToString();
            }
            else if (cell.Value.IsNumeric)
            {
                value = cell.Value.NumericValue.ToString(CultureInfo.InvariantCulture);
            }
            else if (cell.HasFormula)
            {
                // A formula error becomes "NaN" so that later numeric parsing sees a missing value
                // instead of an error name.
                if (cell.Value.IsError)
                {
                    // Only errors other than #N/A are reported; #N/A is treated as a deliberately
                    // missing value and is turned into NaN without a warning.
                    if (cell.Value.ErrorValue.Type != ModelCellErrorType.NA)
                    {
                        AppGlobals.ConsoleWriter.AppendWithTimestamp(ConsolePaneWriter.Channel.DataLoading, "Warning: The cell [" +
                            cell.RowIndex + "," +
                            cell.ColumnIndex + "] of sheet \"" +
                            cell.Sheet.Name + "\" contains a formula that cannot be calculated correctly. The value \"" +
                            cell.Value.ErrorValue.Name + "\" is replaced by NaN.");
                    }
                    value = "NaN";
                    //asume it is a number;
                }
                else
                {
                    // If reading the display text throws InvalidOperationException, the numeric
                    // value is used instead.
                    try
                    {
                        value = cell.Text.Trim();
                    }
                    catch (InvalidOperationException)
                    {
                        value = cell.Value.NumericValue.ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
            else if (cell.Value.IsText)
            {
                value = cell.Text.Trim();
            }

            // Text "#N/A", or "nan" in any casing, is normalized to exactly "NaN", so callers only
            // need to test for one spelling.
            if ((string.Equals(value, "#N/A"))
                || (string.Equals(value, "NaN", StringComparison.OrdinalIgnoreCase)))
            {
                value = "NaN";
            }

            return value;
        }

        /// <summary>
        /// Reads the time of a data row from its DateTime column and fills at most one of the two
        /// outputs: a plain number becomes relative time, and text that only parses as a date
        /// becomes calendar time. A negative index, which FindDateTimeColumn returns when there is
        /// no usable column, leaves both null, and so do an empty or unparseable cell.
        /// </summary>
        public static void FindEntityTime(int dateTimeColumnIndex, Row dataRow, out double? entityRelativeTime, out DateTime? entityCalendarTime)
        {
            entityRelativeTime = null;
            entityCalendarTime = null;
            if (dateTimeColumnIndex < 0)
            {
                return;
            }
            ICell cellDateTime = dataRow[dateTimeColumnIndex];
            if (cellDateTime.HasContent)
            {
                string dateTimeCellText = cellDateTime.Text;

                if (!String.IsNullOrEmpty(dateTimeCellText))
                {
                    double dateTimeValue;
                    // The number test comes first, so text that parses under both rules (for
                    // example "12") is taken as relative time. Both parses use the current
                    // culture.
                    if (double.TryParse(dateTimeCellText, out dateTimeValue))
                    {
                        entityRelativeTime = dateTimeValue;
                    }
                    else
                    {
                        DateTime dt;
                        if (DateTime.TryParse(dateTimeCellText, out dt))
                        {
                            entityCalendarTime = dt;
                        }                        
                    }
                }
            }
        } //FindEntityTime

        /// <summary>
        /// A row is enabled unless its cell holds "False" or "Unchecked" in any casing. Empty cells
        /// and any other text, such as "No" or "0", keep it enabled. The index must point at a real
        /// column of the row.
        /// </summary>
        public static bool IsEnabledEntity(int enabledColumnIndex, Row dataRow)
        {
            bool isEnabled = true;
            ICell cellEnabled = dataRow[enabledColumnIndex];
            if (cellEnabled.HasContent)
            {
                var enabledValueText = cellEnabled.Text;
                if ((enabledValueText.Equals("False", StringComparison.InvariantCultureIgnoreCase))
                    || (enabledValueText.Equals("Unchecked", StringComparison.InvariantCultureIgnoreCase)))
                {
                    isEnabled = false;
                }
            }
            return isEnabled;
        }//IsEnabledEntity

        /// <summary>
        /// Formats a row time for messages. Relative time wins when both values are present, both
        /// values use the current culture, and when neither is set the result is "".
        /// </summary>
        public static string GetEntityTimeToString(double? entityRelativeTime, DateTime? entityCalendarTime)
        {
            string entityTimeAsString = "";
            if (entityRelativeTime.HasValue)
                entityTimeAsString = entityRelativeTime.ToString();
            else
            {
                if (entityCalendarTime.HasValue)
                    entityTimeAsString = entityCalendarTime.ToString();
            }
            return entityTimeAsString;
        }

        /// <summary>
        /// Returns the zero-based index of the header cell reading "DateTime" (case-insensitive,
        /// trimmed), or -1. Single throws both when there is no match and when there are two or
        /// more, and the catch turns both cases into -1. So a sheet with duplicate DateTime headers
        /// is treated as having none.
        /// </summary>
        public static int FindDateTimeColumn(Row fieldsRow)
        {
            try
            {
                var dateTimeColumn = fieldsRow.Cells
                    .Where(cell => !String.IsNullOrEmpty(cell.Text))
                    .Single(cell => String.Equals(cell.Text.Trim(), DATE_TIME_COLUMN, StringComparison.OrdinalIgnoreCase));
                return dateTimeColumn.ColumnIndex;
            }
            catch (Exception)
            {
                return -1;
            }
        }//FindDateTimeColumn()

        /// <summary>
        /// Looks up the Time, CalendarTime and Enabled headers with three separate scans of the
        /// header row. Each output is null when its header is absent. FirstOrDefault means that,
        /// unlike FindDateTimeColumn, a duplicated header resolves to its leftmost cell.
        /// </summary>
        public static void FindBuiltinColumns(Row fieldsRow, out int? relativeTimeColumn, out int? calendarTimeColumn, out int? enabledColumn)
        {
            relativeTimeColumn = null;
            var cell = (from cells in fieldsRow.Cells
                         where !String.IsNullOrEmpty(cells.Text)
                         where String.Equals(cells.Text.Trim(), RELATIVE_TIME_COLUMN, StringComparison.OrdinalIgnoreCase)
                         select cells).FirstOrDefault();
            if (cell != null)
            {
                relativeTimeColumn = cell.ColumnIndex;
            }

            calendarTimeColumn = null;
            var cell2 = (from cells in fieldsRow.Cells
                        where !string.IsNullOrEmpty(cells.Text)
                        where String.Equals(cells.Text.Trim(), CALENDAR_TIME_COLUMN, StringComparison.OrdinalIgnoreCase)
                        select cells).FirstOrDefault();
            if (cell2 != null)
            {
                calendarTimeColumn = cell2.ColumnIndex;
            }

            enabledColumn = null;
            var cell3 = (from cells in fieldsRow.Cells
                        where !string.IsNullOrEmpty(cells.Text)
                        where String.Equals(cells.Text.Trim(), ENABLED_COLUMN, StringComparison.OrdinalIgnoreCase)
                        select cells).FirstOrDefault();
            if (cell3 != null)
            {
                enabledColumn = cell3.ColumnIndex;
            }
        }//FindBuiltinColumns()


        /// <summary>
        /// Find the column of compound keys in Varname based or tidy format
        /// </summary>
        public static Dictionary<string, int> FindKeyColumns(Row fieldsRow, bool hasKey, IEnumerable<string> keyAttributes)
        {
            var attributesItemList = keyAttributes.ToList();
            var keyColumns = new Dictionary<string, int>();
            var setAttributes = 0;

            foreach (var cell in fieldsRow.Cells)
            {
                if (hasKey && !setAttributes.Equals(attributesItemList.Count()))
                {
                    foreach (var keyAttribute in attributesItemList)
                    {
                        if (keyAttribute.Equals(cell.Text.Trim().ToLower(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            keyColumns.Add(keyAttribute, cell.ColumnIndex);
                            setAttributes++;
                            break;
                        }
                    }
                }
            }//foreach Row
            return keyColumns;
        }//FindKeyColumns

        /// <summary>
        /// Find the row of compound keys in Varname across format
        /// </summary>
        public static Dictionary<string, int> FindKeyRows(Column fieldsColumn, bool hasKey, IEnumerable<string> keyAttributes)
        {
            var attributesItemList = keyAttributes.ToList();
            var keyRows = new Dictionary<string, int>();
            var setAttributes = 0;

            Worksheet sheet = fieldsColumn.Sheet;
            for (int i = 0; i < sheet.Rows.Count; i++)
            {
                ICell cell = sheet.Rows[i].Cells[fieldsColumn.Index];
                if (hasKey && !setAttributes.Equals(attributesItemList.Count()))
                {
                    foreach (var keyAttribute in attributesItemList)
                    {
                        if (keyAttribute.Equals(cell.Text.Trim().ToLower(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            keyRows.Add(keyAttribute, i);
                            setAttributes++;
                            break;
                        }
                    }
                }
            }//foreach Column

            return keyRows;
        }//FindKeyRows

        /// <summary>
        /// Find the name or compound name related with an entity in Varname based or tidy format
        /// </summary>
        public static string FindEntityName(bool hasKey, IEnumerable<string> keyAttributes, Row row, Dictionary<string, int> keyColumns, string entityTypeName, Dictionary<string, int> nameCounter)
        {
            string entityName;
            if (hasKey)
            {
                var attributesItemList = keyAttributes.ToList();
                var compoundName = new StringBuilder();
                var attributesReaded = 0;
                bool hasError = false;
                bool isCompoundKey = attributesItemList.Count() > 1;
                foreach (var keyAttribute in attributesItemList)
                {
                    ++attributesReaded;
                    // Emptiness is tested on the untrimmed text, so a cell holding only spaces
                    // counts as present and adds an empty segment after trimming.
                    if (String.IsNullOrEmpty(row[keyColumns[keyAttribute]].Text))
                    {
                        // One blank part of a compound key makes the whole name invalid, because a
                        // partial join could collide with another entity's name.
                        if (isCompoundKey == true)
                        {
                            hasError = true;
                            break;
                        }
                        else
                        { //is a simple key and value missing
                            compoundName.Append(GetUniqueNameForInstanceOf(entityTypeName?.Trim(), nameCounter));
                            break;
                        }
                    }
                    compoundName.Append(row[keyColumns[keyAttribute]].Text?.Trim());
                    if (attributesReaded < attributesItemList.Count())
                        compoundName.Append("|");
                }
                if (hasError)
                {
                    // The placeholder name ends with the entity type. Every faulty row of the same
                    // type therefore gets this same name, and the warning below is how each row
                    // can be told apart.
                    entityName = @"Error in compound key|Simple keys have null values|" + entityTypeName;
                    // Reports the row as one-based, matching the row numbers a spreadsheet user
                    // sees.
                    var msg = string.Format("Warning: The Entity Type \"{0}\" with compound key has entity in row \"{1}\" without values in corresponding simple keys.", entityTypeName, (row.Index + 1));
                    AppGlobals.ConsoleWriter.AppendWithTimestamp(ConsolePaneWriter.Channel.DataLoading, msg);
                }
                else
                {
                    entityName = compoundName.ToString();
                }
            }
            else //has not a key. not mandatory because the first column has the initial value by default.
            {
                entityName = GetUniqueNameForInstanceOf(entityTypeName?.Trim(), nameCounter);
            }
            return entityName;
        }//FindEntityName by rows

        /// <summary>
        /// Find the name or compound name related with an entity in Varname across format.
        /// </summary>
        public static string FindEntityName(bool hasKey, IEnumerable<string> keyAttributes, Column column, Dictionary<string, int> keyRows, string entityTypeName, Dictionary<string, int> nameCounter)
        {
            string entityName;
            if (hasKey)
            {
                var attributesItemList = keyAttributes.ToList();
                var compoundName = new StringBuilder();
                var attributesReaded = 0;
                bool hasError = false;
                bool isCompoundKey = attributesItemList.Count() > 1;

                var rows = column.Sheet.Rows;
                foreach (var keyAttribute in attributesItemList)
                {
                    ++attributesReaded;
                    string cellValue = rows[keyRows[keyAttribute]].Cells[column.Index].Text?.Trim();
                    if (String.IsNullOrEmpty(cellValue))
                    {
                        if (isCompoundKey == true)
                        {
                            hasError = true;
                            break;
                        }
                        else
                        { //is a simple key and value missing
                            compoundName.Append(GetUniqueNameForInstanceOf(entityTypeName, nameCounter));
                            break;
                        }
                    }
                    compoundName.Append(cellValue);
                    if (attributesReaded < attributesItemList.Count())
                        compoundName.Append("|");
                }
                if (hasError)
                {
                    entityName = @"Error in compound key|Simple keys have null values|" + entityTypeName;
                    // Unlike the row version, the column is reported by its zero-based index.
                    var msg = string.Format("Warning: The Entity Type \"{0}\" with compound key has entity in column \"{1}\" without values in corresponding simple keys.", entityTypeName, column.Index);
                    AppGlobals.ConsoleWriter.AppendWithTimestamp(ConsolePaneWriter.Channel.DataLoading, msg);
                }
                else
                {
                    entityName = compoundName.ToString();
                }
            }
            else //has not a key. it is not mandatory because the first row has the initial value by default.
            {
                entityName = GetUniqueNameForInstanceOf(entityTypeName, nameCounter);
            }
            return entityName;
        }//FindEntityName by columns
        


        /// <summary>
        /// Returns the raw string of a text cell, resolved through the worksheet's shared string
        /// table. Any non-text value, numbers included, gives an empty string rather than formatted
        /// text.
        /// </summary>
        public static string GetTextValue(ICell firstCell)
        {
            if (!(firstCell.Value.IsText))
                return string.Empty;
            return firstCell.Value.GetTextValue(firstCell.Worksheet.SharedStringTable);
        }//GetTextValue()

        /// <summary>
        /// Produces "&lt;type&gt;_&lt;n&gt;" names from a per-type counter kept in the caller's
        /// dictionary. The counter starts at 0 and is post-incremented, so successive calls for
        /// "pump" give "pump_0", "pump_1" and so on. Names stay unique only while the same
        /// dictionary is passed for the whole load.
        /// </summary>
        public static string GetUniqueNameForInstanceOf(string entityTypeName, Dictionary<string, int> nameCounter)
        {
            if (!(nameCounter.ContainsKey(entityTypeName)))
            {
                nameCounter.Add(entityTypeName, 0);
            }
            return entityTypeName + "_" + nameCounter[entityTypeName]++;
        }//GetUniqueNameForInstanceOf()

        /// <summary>
        /// Cells that have content but whose text is empty or whitespace do not count, so a row of
        /// blanks or spaces is reported as empty.
        /// </summary>
        public static bool IsEmptyRow(Row row)
        {
            // if a row isn't empty (has not content) and it has any text, return false
            bool isEmptyRow = true;
            foreach (var cell in row.Cells)
            {
                if (cell.HasContent)
                {
                    if (!string.IsNullOrWhiteSpace(cell.Text))
                    {
                        isEmptyRow = false;
                        break;
                    }
                }
            }
            return isEmptyRow;
        }//IsEmptyRow()

        /// <summary>
        /// Checks the given column only in rows that exist on the sheet, and treats whitespace-only
        /// text as empty, the same way IsEmptyRow does.
        /// </summary>
        public static bool IsEmptyColumn(Column column)
        {
            // if a column isn't empty (has not content) and it has any text, return false
            bool isEmptyColumn = true;
            Worksheet sheet = column.Sheet;
            int columnIndex = column.Index;
            IEnumerable<Row> existingRows = sheet.Rows.GetExistingRows();
            foreach (var row in existingRows)
            {
                if (row.Cells.GetCell(columnIndex).HasContent)
                {
                    if (!string.IsNullOrWhiteSpace(row.Cells.GetCell(columnIndex).Text))
                    {
                        isEmptyColumn = false;
                        break;
                    }
                }
            }
            return isEmptyColumn;
        }//IsEmptyColumn()

        /// <summary>
        /// Return true when a sheet is empty
        /// </summary>
        public static bool IsEmptySheet(Worksheet sheet)
        {
            IEnumerable<ICellBase> existingCells = sheet.GetExistingCells();
            bool isEmptySheet = true;
            foreach(ICellBase cell in existingCells)
            {
                if (!cell.Value.IsEmpty)
                {
                    if (!string.IsNullOrEmpty(cell.Value.ToString()))
                    {
                        isEmptySheet = false;
                        break;
                    }
                }
            }
            return isEmptySheet;
        }//IsEmptySheet

        /// <summary>
        /// Parse a string that represents a time unit and returns a string containing the value of this time.
        /// A string that represents a time unit can be a number or a date. If the string is a date it converts to double through "ToOADate()" method or null if fails.
        /// </summary>
        /// <param name="timeValue">A string containing the time value that will be converted to double.</param>
        /// <returns>It returns null when timeValue is not a number or date.</returns>
        public static string ParseTimeValue(string timeValue)
        {
            double result;
            if (double.TryParse(timeValue, out result))
            {
                return result.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                DateTime dt;
                if (DateTime.TryParse(timeValue, out dt))
                {
                    return dt.ToOADate().ToString(CultureInfo.InvariantCulture);
                }
            }
            return null;
        }//ParseTimeValue()

        /// <summary>
        /// Converts time text according to the model run. Without calendar time only numbers are
        /// accepted. With calendar time the date is cut back to the start of its unit (minute,
        /// hour, day, week, month or year) and returned as an OLE Automation date in invariant
        /// text. An unknown unit keeps the full date and time. Blank or unparseable text gives
        /// null.
        /// </summary>
        public static string ParseTimeValue(string timeValue, IModelRunConfig modelRunConfig)
        {
            if (String.IsNullOrWhiteSpace(timeValue))
                return null;
            string unitOfTime = modelRunConfig.UnitOfTime;

            // In relative-time mode date text is refused outright, since it has no place on a
            // numeric time axis.
            if (!modelRunConfig.UsingCalendarTime)
            {
                double result;
                if (double.TryParse(timeValue, out result))
                {
                    return result.ToString(CultureInfo.InvariantCulture);
                }
                return null;
            }

            DateTime dt;
            if (DateTime.TryParse(timeValue, out dt))
            {
                DateTime resultTimeOAD = dt;

                if (unitOfTime.Equals("Minute", StringComparison.OrdinalIgnoreCase))
                {
                    resultTimeOAD = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0);
                }
                else if (unitOfTime.Equals("Hour", StringComparison.OrdinalIgnoreCase))
                {
                    resultTimeOAD = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0);
                }
                else if (unitOfTime.Equals("Day", StringComparison.OrdinalIgnoreCase))
                {
                    resultTimeOAD = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                }
                else if (unitOfTime.Equals("Week", StringComparison.OrdinalIgnoreCase))
                {
                    DateTime mrInitialTime = modelRunConfig.InitialCalendarTime;
                    DateTime mrFinalTime = modelRunConfig.FinalCalendarTime;

                    DateTime dtCompare = mrInitialTime;
                    DateTime dtCompareTime = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);

                    DateTime dtPlus7;
                    // If the date lies before the initial time or after the final time, the loop
                    // does not run or does not match, and the original date and time, not cut
                    // back, is returned.
                    while ((dtCompare <= dtCompareTime) && (dtCompareTime <= mrFinalTime))
                    {
                        dtPlus7 = dtCompare.AddDays(7);
                        if (dtCompareTime < dtPlus7)
                        {
                            resultTimeOAD = dtCompare;
                            break;
                        }
                        dtCompare = dtPlus7;
                    }
                }
                else if (unitOfTime.Equals("Month", StringComparison.OrdinalIgnoreCase))
                {
                    resultTimeOAD = new DateTime(dt.Year, dt.Month, 1, 0, 0, 0);
                }
                else if (unitOfTime.Equals("Year", StringComparison.OrdinalIgnoreCase))
                {
                    resultTimeOAD = new DateTime(dt.Year, 1, 1, 0, 0, 0);
                }

                return resultTimeOAD.ToOADate().ToString(CultureInfo.InvariantCulture);
            }

            return null;
        }//ParseTimeValue()
         

        /// <summary>
        /// Function that takes a year and a week of this year and returns the first date of ISO_8601 week
        /// </summary>
        public static DateTime FirstDateOfWeekIso8601(int year, int weekOfYear)
        {
            DateTime jan1 = new DateTime(year, 1, 1);

            int daysOffset = DayOfWeek.Thursday - jan1.DayOfWeek;

            DateTime firstThursday = jan1.AddDays(daysOffset);
            var cal = CultureInfo.CurrentCulture.Calendar;
            int firstWeek = cal.GetWeekOfYear(firstThursday, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

            var weekNum = weekOfYear;
            if (firstWeek <= 1)
            {
                weekNum -= 1;
            }
            var result = firstThursday.AddDays(weekNum * 7);
            return result.AddDays(-3);
        }//FirstDateOfWeekIso8601()

        /// <summary>
        /// Function that takes a DateTime and returns it as ISO_8601.
        /// </summary>
        public static int GetWeekOfYearIso8601(DateTime date)
        {
            var currentCulture = CultureInfo.CurrentCulture;
            int weekDayOfTheDate = (int)currentCulture.Calendar.GetDayOfWeek(date);
            return currentCulture.Calendar.GetWeekOfYear(date.AddDays(4 - (weekDayOfTheDate == 0 ? 7 : weekDayOfTheDate)), CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        }//GetWeekOfYearIso8601()

        /// <summary>
        /// Sorts the cells of the first row into the Varname, Value and DateTime header cells plus
        /// all other cells, and sets a flag for each header it finds. If a header appears twice,
        /// the later cell replaces the earlier one. The cells are cast to Cell, so the row must
        /// hold that concrete type.
        /// </summary>
        public static void ReadFirstRow(Worksheet sheet, out bool hasDateTimeText, out bool hasVarNameText, out bool hasValueText, out List<Cell> otherCellsOfFirstRow, out ICell varNameCell, out ICell valueCell, out ICell dateTimeCell)
        {
            hasVarNameText = false;
            hasValueText = false;
            hasDateTimeText = false;

            otherCellsOfFirstRow = new List<Cell>();
            varNameCell = null;
            valueCell = null;
            dateTimeCell = null;

            foreach (Cell firstRowCell in sheet.Rows[0].Cells)
            {
                if (VARIABLES_COLUMN.Equals(firstRowCell.Text.Trim().ToLower(), StringComparison.InvariantCultureIgnoreCase))
                {
                    varNameCell = firstRowCell;
                    hasVarNameText = true;
                    continue; 
                }
                if (VALUES_COLUMN.Equals(firstRowCell.Text.Trim().ToLower(), StringComparison.InvariantCultureIgnoreCase))
                {
                    valueCell = firstRowCell;
                    hasValueText = true;
                    continue;
                }
                if (DATE_TIME_COLUMN.Equals(firstRowCell.Text.Trim().ToLower(), StringComparison.InvariantCultureIgnoreCase))
                {
                    dateTimeCell = firstRowCell;
                    hasDateTimeText = true;
                    continue;
                }
                otherCellsOfFirstRow.Add(firstRowCell);
            }//foreach

        }//ReadFirstRow()

        /// <summary>
        /// Classifies a header cell as a relative time (a number) or a calendar time (a date), and
        /// sets at most one output. The number test runs first, so a header such as "12" is always
        /// relative time, and an empty cell leaves both outputs null.
        /// </summary>
        public static void FindTime(ICell cell, out double? relativeTimeValue, out DateTime? calendarTimeValue)
        {
            relativeTimeValue = null;
            calendarTimeValue = null;
            if (cell.HasContent)
            {
                var headerCellText = cell.Text;
                if (String.IsNullOrEmpty(headerCellText))
                    return;

                double result;
                if (double.TryParse(headerCellText, out result))
                {
                    relativeTimeValue = result;
                    return;
                }

                DateTime dt;
                if (DateTime.TryParse(headerCellText, out dt))
                {
                    calendarTimeValue = dt;
                }
            }
        }//FindTime()

        /// <summary>
        /// Tidy layout: a DateTime header without a Varname header, whether or not a Value header
        /// is present.
        /// </summary>
        public static bool SearchForTidyFormat(bool hasDateTimeText, bool hasVarNameText)
        {
            return (hasDateTimeText && !hasVarNameText);
        }//SearchForTidyFormat()

        /// <summary>
        /// Relational layout needs all three headers, so a sheet with DateTime and Value but no
        /// Varname is left to the tidy test.
        /// </summary>
        public static bool SearchForRelationalFormat(bool hasVarNameText, bool hasValueText, bool hasDateTimeText)
        {
            return (hasVarNameText && hasValueText && hasDateTimeText);
        }//SearchForRelationalFormat()

        /// <summary>
        /// Tests the layout where variables run down the rows and times run across the header row:
        /// Varname must be the only built-in header. Header cells that are neither times nor
        /// Varname become key attributes, with repeats collected in duplicateKeyAttributes. For
        /// example, headers Varname, Region, 1, 2, 3 give keys [Region] and true.
        /// </summary>
        public static bool SearchForTabularAcrossFormat(bool hasVarNameText, bool hasValueText, bool hasDateTimeText, Worksheet sheet, out List<string> keyAttributes, out UniqueItemsList<string> duplicateKeyAttributes)
        {
            bool hasTabularAcrossFormat = false;

            keyAttributes = new List<string>();
            duplicateKeyAttributes = new UniqueItemsList<string>();

            if (hasVarNameText && !(hasValueText) && !(hasDateTimeText))
            {
                var cellsWithRelativeTime = new List<ICell>();
                var cellsWithCalendarTime = new List<ICell>();
                
                for (int i = 0; i < sheet.Rows[0].Cells.Count; i++)
                {
                    var cell = sheet.Rows[0].Cells[i];
                    double? relativeTimeOnCell;
                    DateTime? calendarTimeOnCell;
                    FindTime(cell, out relativeTimeOnCell, out calendarTimeOnCell);
                    if (!(relativeTimeOnCell.HasValue) && !(calendarTimeOnCell.HasValue))
                    {
                        if (!VARIABLES_COLUMN.Equals(cell.Text.Trim().ToLower(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            AddField(ReadCellValue((Cell)cell), keyAttributes, duplicateKeyAttributes);
                        }
                    }
                    if (relativeTimeOnCell.HasValue)
                    {
                        cellsWithRelativeTime.Add(cell);
                    }
                    if (calendarTimeOnCell.HasValue)
                    {
                        cellsWithCalendarTime.Add(cell);
                    }
                }//for

                // The time headers must all be of one kind: a mix of numbers and dates, or no time
                // headers at all, makes the exclusive-or false.
                if (cellsWithRelativeTime.Any() ^ cellsWithCalendarTime.Any())
                {
                    hasTabularAcrossFormat = true;
                }
            }

            return hasTabularAcrossFormat;
        }//SearchForTabularAcrossFormat()

        /// <summary>
        /// Tests the layout where times run down column A: it scans the first cell of every row,
        /// collects non-time labels as key attributes, and records the cell that holds Varname. It
        /// needs Varname in that column and time cells of only one kind. The outputs are filled
        /// even when the result is false.
        /// </summary>
        public static bool SearchForTabularDownFormat(bool hasDateTimeText, Worksheet sheet, out List<string> keyAttributes, out UniqueItemsList<string> duplicateKeyAttributes, out ICell varNameCell)
        {
            bool hasTabularDownFormat = false;

            keyAttributes = new List<string>();
            duplicateKeyAttributes = new UniqueItemsList<string>();
            varNameCell = null;


            bool hasVarNameTextInColumn1 = false;
            if (!(hasDateTimeText))
            {
                var cellsWithRelativeTime = new List<ICell>();
                var cellsWithCalendarTime = new List<ICell>();

                for (int rowIndex = 0; rowIndex < sheet.Rows.Count; rowIndex++)
                {
                    var cell = sheet.Rows[rowIndex].Cells[0];
                    double? relativeTimeOnCell;
                    DateTime? calendarTimeOnCell;
                    FindTime(cell, out relativeTimeOnCell, out calendarTimeOnCell);
                    if (!(relativeTimeOnCell.HasValue) && !(calendarTimeOnCell.HasValue))
                    {
                        if (!VARIABLES_COLUMN.Equals(cell.Text.Trim().ToLower(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            AddField(ReadCellValue((Cell)cell), keyAttributes, duplicateKeyAttributes);
                        }
                        else
                        {
                            hasVarNameTextInColumn1 = true;
                            varNameCell = cell;
                        }
                    }
                    if (relativeTimeOnCell.HasValue)
                    {
                        cellsWithRelativeTime.Add(cell);
                    }
                    if (calendarTimeOnCell.HasValue)
                    {
                        cellsWithCalendarTime.Add(cell);
                    }
                }//for

                // Uses the non-short-circuit &, which gives the same result as && here because
                // both operands are plain booleans.
                if ((cellsWithRelativeTime.Any() ^ cellsWithCalendarTime.Any()) & hasVarNameTextInColumn1)
                {
                    hasTabularDownFormat = true;
                }
            }

            return hasTabularDownFormat;
        }//SearchForTabularDownFormat()

        /// <summary>
        /// Adds a field name unless a case-insensitive match is already listed; a repeat goes to
        /// duplicateFields instead. The first spelling seen is the one kept, so "Region" followed
        /// by "REGION" keeps "Region" and records "REGION" as a duplicate.
        /// </summary>
        public static void AddField(string fieldName, List<string> fieldList, UniqueItemsList<string> duplicateFields)
        {
            if (fieldList.FirstOrDefault((name) => name.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase)) == null)
            {
                fieldList.Add(fieldName);
            }
            else
            {
                duplicateFields.Add(fieldName);
            }
        }

        /// <summary>
        /// Parses with the current culture, so whether a text counts as a date can change from one
        /// machine to another.
        /// </summary>
        public static bool IsDateTimeValue(string timeValue)
        {
            bool result = false;
            DateTime dt;
            if (DateTime.TryParse(timeValue, out dt))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Opens the file with the process start mechanism, which launches the file itself, when it
        /// exists. A missing file only produces a warning naming the file and its full path, and
        /// nothing is thrown to the caller.
        /// </summary>
        public static void OpenFile(string pathFile)
        {
            if (File.Exists(pathFile))
            {
                Process.Start(pathFile);
            }
            else
            {
                string msg = string.Format("Warning: Missing File: The system cannot find the file: {0} specified in the following path {1}.", Path.GetFileName(pathFile), pathFile);
                AppGlobals.ConsoleWriter.AppendWithTimestamp(ConsolePaneWriter.Channel.DataLoading, msg);
            }
        }//OpenFile

        /// <summary>
        /// Converts strings to doubles one to one, so the output has the same length and order as
        /// the input. Blank entries become NaN without a warning. Unparseable text other than
        /// "Infinity" or "-Infinity" also becomes NaN but logs a warning. For example, ["4", "",
        /// "abc"] gives [4, NaN, NaN] with one warning.
        /// </summary>
        public static double[] ConvertAllToDouble(string[] items)
        {
            var itemCount = items.Length;
            var doublesArray = new double[itemCount];
            for (int j = 0; j < itemCount; ++j)
            {
                if (!string.IsNullOrWhiteSpace(items[j]))
                {
                    double number;
                    if (double.TryParse(items[j], out number))
                    {
                        doublesArray[j] = number;
                    }
                    else if (items[j].Equals("Infinity", StringComparison.OrdinalIgnoreCase))
                    {
                        doublesArray[j] = double.PositiveInfinity;
                    }
                    else if (items[j].Equals("-Infinity", StringComparison.OrdinalIgnoreCase))
                    {
                        doublesArray[j] = double.NegativeInfinity;
                    }
                    else
                    {
                        string msg = string.Format("Warning: The system can't parse {0} to double. It is replaced by NaN.", items[j]);
                        AppGlobals.ConsoleWriter.AppendWithTimestamp(ConsolePaneWriter.Channel.DataLoading, msg);
                        doublesArray[j] = double.NaN;
                    }
                }
                else
                {
                    doublesArray[j] = double.NaN;
                }
            }
            return doublesArray;
        }//ConvertAllToDouble

        /// <summary>
        /// Convert column number into an Excel column name letters
        /// </summary>
        public static string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber + 1;
            string columnName = String.Empty;
            int modulo;

            while (dividend > 0)
            {
                modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = ((dividend - modulo) / 26);
            }

            return columnName;
        }//GetExcelColumnName

        /// <summary>
        /// Convert row number into an Excel row number
        /// </summary>
        public static string GetExcelRowNumber(int rowNumber)
        {
            return (rowNumber + 1).ToString();
        }//GetExcelRowNumber

    }//Utility
}
