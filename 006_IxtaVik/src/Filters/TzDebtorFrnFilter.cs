namespace IxtaVik
{
	[TzSetupTable(TzTable.Debtor, true)]
	public enum TzDebtorFrnFilter
	{
		AccountCaption,
		[TzField("AdrNr", TzFieldType.String)]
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
