namespace SynoLio
{
	using System;

	/// <summary>
	/// This class sets the granularity at which the Run timer "wakes up" to do a cycle through the periodDelegate.
	/// </summary>
	public class VMetronomeFast 
	{
		/// <summary>
		/// For annual and monthly calendar cycles, this is the number of years or months, respectively, that indicate
		/// the progress of the timer.
		/// </summary>
		public int IntegralPeriodCount { get; set; }
		/// <summary>
		/// For basic linear advancement, this is the time increment used.
		/// </summary>
		public TimeSpan TimeSpanInterval { get; set; }
		/// <summary>
		/// For all non-linear calendar cycles, this is the time advance seed common to all entities in
		/// the model.
		/// </summary>
		public double CustomPeriodCount { get; set; }

		public CustomPeriod MyCustomPeriod { get; set; }
		public int StartingDay { get; set; }
		public int CycleLength { get; set; }
		public int CycleCounter { get; set; }

		public DateTime FinishAt { get; set; }

		public TimeControl VTimeControl { get; set; }

		/// <summary>
		/// Typical constructor for a basic, linear VMetronome.
		/// </summary>
		public VMetronomeFast(DateTime startAt, DateTime finishAfter, TimeSpan period)
		{
			this.TimeSpanInterval = period;
			this.FinishAt = finishAfter;
		}

		/// <summary>
		/// Typical constructor for a more complex, non-linear VMetronome.
		/// </summary>
		public VMetronomeFast(DateTime startAt, DateTime finishAfter, CustomPeriod period, double customPeriodCount, TimeSpan interval)
		{
			this.MyCustomPeriod = period;
			this.CustomPeriodCount = customPeriodCount;
			this.TimeSpanInterval = interval;
			this.StartingDay = startAt.Day; 
			this.FinishAt = finishAfter;
			// The small offset keeps a count such as 2.9999999 from truncating to 2.
			this.IntegralPeriodCount = (int)(customPeriodCount + 0.00001);
			if (Math.Abs(this.IntegralPeriodCount - customPeriodCount) > 0.0001)
			{
				// Not a whole number of units per interval.
				this.IntegralPeriodCount = 0; // For future support of fractional increments.
				this.CycleCounter = 0;
				// For a fraction such as 0.25 this gives 4, the number of ticks after which the
				// date is snapped back to StartingDay.
				this.CycleLength = (int)(1.0 / customPeriodCount);
			}
		}

		public DateTime GetTimeOfNextTick(DateTime currentsimDateTime)
		{
			var tick =  currentsimDateTime;
			switch (this.MyCustomPeriod)
			{
				case CustomPeriod.Monthly:
					if (this.IntegralPeriodCount > 0)
						return tick.AddMonths(this.IntegralPeriodCount);
					// Complex-case is handled below.
					break;
				case CustomPeriod.Annual:
					if (this.IntegralPeriodCount > 0)
						return tick.AddYears(this.IntegralPeriodCount);
					// Complex-case is handled below.
					break;
			}
			// Linear case, and fractional monthly or annual case, both advance by
			// TimeSpanInterval.
			var next = tick + this.TimeSpanInterval;
			this.CycleCounter += 1;
			if (this.CycleCounter == this.CycleLength)
			{
				this.CycleCounter = 0;
				if (next.Month == tick.Month)
				{
					// Snapping to StartingDay is capped at the month's length, so a start day of
					// 31 becomes 28 or 29 in February.
					next = NearestDayOfMonth(next, this.StartingDay);
				}
				else
				{
					next = NearestDayOfMonth(next, this.StartingDay);
				}
			}
			return next;
		}

		/// <summary>
		/// The date on the given day of the month, capped at the month's length, nearest to date
		/// in date's month or the month before. A cycle of fixed 31-day or 366-day steps ends at
		/// most a few days past that day, so a start on the 31st comes back to the 31st, or to the
		/// last day of a shorter month, and never a month later.
		/// </summary>
		public static DateTime NearestDayOfMonth(DateTime date, int day)
		{
			var inMonth = new DateTime(date.Year, date.Month, Math.Min(day, DateTime.DaysInMonth(date.Year, date.Month)));
			var monthBefore = new DateTime(date.Year, date.Month, 1).AddMonths(-1);
			var inMonthBefore = new DateTime(monthBefore.Year, monthBefore.Month, Math.Min(day, DateTime.DaysInMonth(monthBefore.Year, monthBefore.Month)));
			return date - inMonthBefore < (inMonth - date).Duration() ? inMonthBefore : inMonth;
		}

		public bool ApproximatelyEqual(double a, double b)
		{
			return Math.Abs(a - b) < 0.000001;
		}

		public static VMetronomeFast GetMetronomeFromTimeControl(TimeControl timeControl)
		{
			if (timeControl.CustomPeriod == CustomPeriod.Monthly || timeControl.CustomPeriod == CustomPeriod.Annual)
				return new VMetronomeFast(timeControl.CalendarStartTime, timeControl.CalendarEndTime, timeControl.CustomPeriod, timeControl.RelativeTimeStep, timeControl.CalendarTimeStep);
			else
				return new VMetronomeFast(timeControl.CalendarStartTime, timeControl.CalendarEndTime + timeControl.CalendarTimeStep, timeControl.CalendarTimeStep);
		}

		public static VMetronomeFast GetSavePerMetronomeFromTimeControl(TimeControl timeControl)
		{
			if (timeControl.CustomPeriod == CustomPeriod.Monthly || timeControl.CustomPeriod == CustomPeriod.Annual)
				return new VMetronomeFast(timeControl.CalendarSaveStartTime, timeControl.CalendarSaveEndTime, timeControl.CustomPeriod, timeControl.RelativeSaveTimeStep, timeControl.CalendarSaveTimeStep);
			else
				return new VMetronomeFast(timeControl.CalendarSaveStartTime, timeControl.CalendarSaveEndTime + timeControl.CalendarSaveTimeStep, timeControl.CalendarSaveTimeStep);
		}
	}
}
