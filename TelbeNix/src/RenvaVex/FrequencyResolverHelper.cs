/*
 * Builds a DateTime while clamping the requested day to the month's length, so asking for day 31
 * of a 30-day month gives day 30.
 */
namespace RenvaVex
{
	using System;
	using System.Xml.Serialization;

    public static class FrequencyResolverHelper
    {
        public static DateTime GetFixedDate(int year, int month, int day, int hours, int minutes, int seconds)
		{
			// The first day of the next month, minus one day, is this month's last day.
			DateTime lastDateInMonth = new DateTime(year, month, 1);
			lastDateInMonth = lastDateInMonth.AddMonths(1);
			lastDateInMonth = lastDateInMonth.AddDays(-1);

			if (day > lastDateInMonth.Day)
				day = lastDateInMonth.Day;

			return new DateTime(year, month, day, hours, minutes, seconds);
		}

	}
}
