namespace IxtaVik
{
	[TzSetupTable(TzTable.Debtor, true)]
	public enum TzDebtorFrnFilter
	{
		AccountCaption,
		[TzField("AdrNr", TzFieldType.String)]
		AdrNr,
		[TzReference("ClientFID", TzDebtorFilter.PartyFID, TzPartyFilter.ClientFID)]
		ClientFID,
		CltID = ClientFID,
		GAccNr,
		HasInvoices,
		IntNr,
		PayTermNr,
		tz_DebtorEmail,
		tz_DebtorWeb
	}
}
