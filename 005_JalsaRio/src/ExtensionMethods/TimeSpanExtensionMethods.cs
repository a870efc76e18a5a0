/*
 * Reports whether a span isn't a whole number of days; 36 hours gives 1.5 days, so true.
 */
using System;

namespace JalsaRio.ExtensionMethods
{
	public static class TimeSpanExtensionMethods
	{
		public static bool HasDayFractions(this TimeSpan span)
		{
			return (Math.Truncate(span.TotalDays) == span.TotalDays) == false;
		}
	}
}
