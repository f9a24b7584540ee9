using System.Data;

namespace IxtaVik
{
	/// <summary>
	/// Row of the FiscalYear table; a pick list shows its name.
	/// </summary>
	[TzTableName(TzTable.FiscalYear)]
	public class TzFiscalYearDataRow : TzDataRow
	{
		public TzFiscalYearDataRow(DataRow row) : base(row)
		{
		}

		public override string ToString()
		{
			return this[TzFiscalYearFilter.CFyName].StringTrimValue;
		}
	}
}
