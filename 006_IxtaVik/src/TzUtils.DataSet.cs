using System;
using System.Data;

namespace IxtaVik
{
	public static partial class TzUtils
	{
		/// <summary>
		/// Moves every date of the DataSet by years (debug runs on old data).
		/// </summary>
		public static void IncreaseDataSetDateYear(DataSet ds, int years)
		{
			if (years == 0)
				return;
			foreach (DataTable table in ds.Tables)
				foreach (DataColumn column in table.Columns)
					if (column.DataType == typeof(DateTime))
						foreach (DataRow row in table.Rows)
							if (!(row[column] is DBNull))
								row[column] = ((DateTime)row[column]).AddYears(years);
		}
	}
}
