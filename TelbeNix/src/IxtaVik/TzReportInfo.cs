using System.Data;

namespace IxtaVik
{
	/// <summary>
	/// The info row of a report being printed (reportID, reportType, name, dataMember, ...), read
	/// by column name.
	/// </summary>
	public class TzReportInfo
	{
		private TzDataRow row = new TzDataRow();

		public TzDataCell this[string column]
		{
			get { return row[column]; }
		}

		/// <summary>Takes a copy of the row (with the table's columns).</summary>
		public void Import(DataTable table, DataRow source)
		{
			DataTable copy = table.Clone();
			copy.ImportRow(source);
			row = new TzDataRow(copy.Rows[0]);
		}
	}
}
