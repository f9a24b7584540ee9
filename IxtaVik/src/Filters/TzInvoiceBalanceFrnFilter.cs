namespace IxtaVik
{
	[TzSetupTable(TzTable.InvoiceBalance, true)]
	public enum TzInvoiceBalanceFrnFilter
	{
		ClientFID,
		FiscalYear,
		FiscalYearID
	}
}
