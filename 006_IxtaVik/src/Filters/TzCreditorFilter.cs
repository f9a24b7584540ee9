namespace IxtaVik
{
	[TzSetupTable(TzTable.Creditor)]
	public enum TzCreditorFilter
	{
		AccountFID,
		AdrID,
		ceDefaultPayTermFID,
		cePartyFID,
		CreditorID,
		DefaultAccountFID,
		GAccID,
		ID,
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
