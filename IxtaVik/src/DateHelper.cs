using System;
using System.Collections.Generic;

namespace IxtaVik
{
	/// <summary>Date ranges of balance columns.</summary>
	public static class DateHelper
	{
		/// <summary>
		/// The months of a period as [from, until] pairs (the first and last cut to the period),
		/// padded with [MinValue, MinValue] pairs to twelve so that the columns of a short year
		/// line up with those of a full one.
		/// </summary>
		public static List<DateTime[]> GetDateColumns(DateTime dateFrom, DateTime dateUntil)
		{
			List<DateTime[]> columns = new List<DateTime[]>();
			for (DateTime month = new DateTime(dateFrom.Year, dateFrom.Month, 1); month <= dateUntil.Date; month = month.AddMonths(1))
			{
				DateTime from = month < dateFrom.Date ? dateFrom.Date : month;
				DateTime until = month.AddMonths(1).AddDays(-1);
				columns.Add(new[] { from, until > dateUntil.Date ? dateUntil.Date : until });
			}
			while (columns.Count < 12)
				columns.Add(new[] { DateTime.MinValue, DateTime.MinValue });
			return columns;
		}
	}
}
