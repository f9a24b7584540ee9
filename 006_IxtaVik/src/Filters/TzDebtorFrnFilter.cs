namespace IxtaVik
{
	[TzSetupTable(TzTable.Debtor, true)]
	public enum TzDebtorFrnFilter
	{
		AccountCaption,
		AdrNr,
		ClientFID,
		CltID,
		GAccNr,
		HasInvoices,
		IntNr,
		PayTermNr,
		tz_DebtorEmail,
		tz_DebtorWeb
	}
}
