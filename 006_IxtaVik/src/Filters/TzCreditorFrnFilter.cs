namespace IxtaVik
{
	[TzSetupTable(TzTable.Creditor, true)]
	public enum TzCreditorFrnFilter
	{
		AccountCaption,
		[TzField("AdrNr", TzFieldType.String)]
		AdrNr,
		[TzReference("ClientFID", TzCreditorFilter.PartyFID, TzPartyFilter.ClientFID)]
		ClientFID,
		CltID = ClientFID,
		GAccNr,
		HasInvoices,
		IntNr,
		PayTermNr,
		PersonTypeFID,
		tz_CreditorEmail,
		tz_CreditorWeb
	}
}
