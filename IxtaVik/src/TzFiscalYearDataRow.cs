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

		/// <summary>A new fiscal year row.</summary>
		public TzFiscalYearDataRow() : base(TzTable.FiscalYear)
		{
		}

		public override string ToString()
		{
			return this[TzFiscalYearFilter.CFyName].StringTrimValue;
		}
	}

	/// <summary>A row of the VAT periods.</summary>
	public class TzVATPeriodDataRow : TzDataRow
	{
		public TzVATPeriodDataRow() : base(TzTable.VatPeriod)
		{
		}
	}
}
