using System;
using System.Globalization;

namespace IxtaVik
{
	/// <summary>
	/// Reads date placeholders written as day/month/year ("dd/MM/yyyy"), where a part may be a
	/// number or "&lt;" or "&gt;" for that part of the period's first or last date: "&lt;/&lt;/&lt;"
	/// is the first day of the period, "&gt;/&gt;/&gt;" the last.
	/// </summary>
	public class TzDateTimeJockerManager
	{
		readonly DateTime from;
		readonly DateTime until;

		public TzDateTimeJockerManager(DateTime from, DateTime until)
		{
			this.from = from;
			this.until = until;
		}

		/// <summary>
		/// The date the placeholder stands for; false when it is no valid date.
		/// </summary>
		public bool GetDate(string joker, out DateTime date)
		{
			date = DateTime.MinValue;
			if (string.IsNullOrEmpty(joker))
				return false;
			string[] parts = joker.Trim().Split('/');
			int day, month, year;
			if (parts.Length != 3
				|| !GetPart(parts[2], from.Year, until.Year, out year)
				|| !GetPart(parts[1], from.Month, until.Month, out month)
				|| !GetPart(parts[0], from.Day, until.Day, out day))
				return false;
			if (year < 1 || year > 9999 || month < 1 || month > 12 || day < 1)
				return false;
			// A day the month lacks (31 in April, or the period's last day in a shorter month) becomes
			// the last day of the month.
			day = Math.Min(day, DateTime.DaysInMonth(year, month));
			date = new DateTime(year, month, day);
			return true;
		}

		static bool GetPart(string part, int first, int last, out int value)
		{
			part = part.Trim();
			if (part == "<")
			{
				value = first;
				return true;
			}
			if (part == ">")
			{
				value = last;
				return true;
			}
			return int.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out value);
		}
	}
}
