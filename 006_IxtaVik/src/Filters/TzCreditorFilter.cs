namespace IxtaVik
{
	[TzSetupTable(TzTable.Creditor)]
	public enum TzCreditorFilter
	{
		CreditorID,
		ID = CreditorID,
		AccountFID,
		AdrID,
		ceDefaultPayTermFID,
		cePartyFID,
		DefaultAccountFID,
		GAccID,
		InvoiceID,
		PartyFID,
		partyFID = PartyFID,
		PartyID,
		PayChgDate,
		PayChgUser,
		PayMethodFID,
		PayTermFID,
		PayTermID,
		PrID,
		tz_CreditorCurrencyFID,
		tz_CreditorPartyFID,
		tz_CreditorPaymentTermFID,
		tz_CreditorPayMethodFID
	}
}
