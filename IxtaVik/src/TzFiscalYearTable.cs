namespace IxtaVik
{
	public enum TzFiscalYearTable
	{
		// BaseName as a table (TzDBManager.Table) is the fiscal year table.
		BaseName = TzTable.FiscalYear
	}
}
