namespace IxtaVik
{
	[TzSetupTable(TzTable.Creditor, true)]
	public enum TzCreditorFrnFilter
	{
		AccountCaption,
		[TzReference("ClientFID", TzCreditorFilter.PartyFID, TzPartyFilter.ClientFID)]
		ClientFID,
		CltID = ClientFID,
		HasInvoices,
		PersonTypeFID,
		tz_CreditorEmail,
		tz_CreditorWeb
	}
}
