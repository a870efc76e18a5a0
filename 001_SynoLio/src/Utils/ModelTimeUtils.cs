/*
 * Turns time text from model data into number strings in the invariant culture, either as a plain
 * number or as a date converted to an OLE Automation day count. It also finds the Monday that
 * starts an ISO 8601 week. The overload that takes a run config picks number or date parsing by
 * whether the run uses calendar time, then rounds dates down to the start of the run's unit of
 * time.
 */
using System;
using System.Globalization;

namespace SynoLio.Utils
{
    public class ModelTimeUtils
    {
        public static string ParseTimeValue(string timeValue)
        {

            Double doubleTimeValue;
            // Parsing uses the current culture and output uses the invariant one, so text such as
            // "2020" comes back as the number 2020 before any date parse is tried.
            if (Double.TryParse(timeValue, out doubleTimeValue))
            {
                return doubleTimeValue.ToString(CultureInfo.InvariantCulture);
            }

            DateTime dateTime;
            if (DateTime.TryParse(timeValue, out dateTime))
            {
                // ToOADate gives a day count with the time of day as a fraction, so midday adds
                // 0.5.
                return dateTime.ToOADate().ToString(CultureInfo.InvariantCulture);
            }
            return null;
        }

        public static string ParseTimeValue(string timeValue, IModelRunConfig modelRunConfig)
        {
            if (String.IsNullOrWhiteSpace(timeValue))
                return null;

            var unitOfTime = modelRunConfig.UnitOfTime;
            DateTime dateTime;

            // Without calendar time only plain numbers are accepted, and date text returns null.
            if (!modelRunConfig.UsingCalendarTime)
            {
                double doubleTimeValue;

                if (Double.TryParse(timeValue, out doubleTimeValue))
                    return doubleTimeValue.ToString(CultureInfo.InvariantCulture);

                else
                {
                    return null;
                }

            }
            else if (DateTime.TryParse(timeValue, out dateTime))
            {
                var roundedDateTime = dateTime;
                // Each branch truncates the date to the start of its unit; a unit not listed
                // leaves the parsed date as it is, time of day included.
                if (unitOfTime.Equals("Minute", StringComparison.OrdinalIgnoreCase))
                {
                    roundedDateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, 0);
                }
                else if (unitOfTime.Equals("Hour", StringComparison.OrdinalIgnoreCase))
                {
                    roundedDateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0);
                }
                else if (unitOfTime.Equals("Day", StringComparison.OrdinalIgnoreCase))
                {
                    roundedDateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0);
                }
                else if (unitOfTime.Equals("Week", StringComparison.OrdinalIgnoreCase))
                {
                    var initialTime = modelRunConfig.InitialCalendarTime;
                    var finalTime = modelRunConfig.FinalCalendarTime;
                    var normalizedDateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0);
                    // Steps from the run's initial calendar time in seven-day blocks and takes the
                    // block that holds the day, so weeks are aligned to the run start, not to a
                    // weekday. If the start is the 1st and the date is the 10th, the 1st is
                    // skipped because the 10th is not before the 8th, and the 8th is taken. Dates
                    // before the start or after the final time keep their unrounded value.
                    for (DateTime weekDateTime = initialTime; weekDateTime <= normalizedDateTime && normalizedDateTime <= finalTime; weekDateTime = weekDateTime.AddDays(7))
                    {
                        var sevenDaysLater = weekDateTime.AddDays(7);
                        if (normalizedDateTime >= sevenDaysLater)
                            continue;
                        roundedDateTime = weekDateTime;
                        break;
                    }
                }
                else if (unitOfTime.Equals("Month", StringComparison.OrdinalIgnoreCase))
                {
                    roundedDateTime = new DateTime(dateTime.Year, dateTime.Month, 1, 0, 0, 0);
                }
                else if (unitOfTime.Equals("Year", StringComparison.OrdinalIgnoreCase))
                {
                    roundedDateTime = new DateTime(dateTime.Year, 1, 1, 0, 0, 0);
                }
                return roundedDateTime.ToOADate().ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Anchors on the year's first Thursday, which ISO week numbering always places in week 1,
        /// then counts whole weeks from there.
        /// </summary>
        public static DateTime FirstDateOfWeekIso8601(int year, int weekOfYear)
        {
            var jan1 = new DateTime(year, 1, 1);
            // DayOfWeek counts Sunday as 0, so the offset runs from -2 to 4, and the Thursday can
            // fall in the previous year.
            var daysOffset = (int)DayOfWeek.Thursday - (int)jan1.DayOfWeek;

            var firstThursday = jan1.AddDays(daysOffset);

            var cal = CultureInfo.CurrentCulture.Calendar;
            var firstWeek = cal.GetWeekOfYear(firstThursday, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

            var finalWeek = weekOfYear;
            // When the anchor Thursday counts as week 1, one is subtracted, so adding finalWeek
            // weeks lands on the Thursday of the requested week.
            if (firstWeek <= 1)
            {
                --finalWeek;
            }

            var weekDate = firstThursday.AddDays(finalWeek * 7);
            // Stepping back three days moves from that Thursday to the Monday that opens its week.
            return (weekDate.AddDays(-3));
        }
    }
}
