namespace IxtaVik
{
	[TzSetupTable(TzTable.Creditor)]
	public enum TzCreditorFilter
	{
		CreditorID,
		ID = CreditorID,
		[TzField("AccountFID", TzFieldType.Integer1m)]
		AccountFID,
		[TzField("AdrID", TzFieldType.Integer1m)]
		AdrID,
		[TzField("ceDefaultPayTermFID", TzFieldType.Integer1m)]
		ceDefaultPayTermFID,
		cePartyFID,
		[TzField("DefaultAccountFID", TzFieldType.Integer1m)]
		DefaultAccountFID,
		GAccID,
		InvoiceID,
		[TzField("PartyFID", TzFieldType.Integer1m)]
		PartyFID,
		partyFID = PartyFID,
		PartyID,
		PayChgDate,
		PayChgUser,
		[TzField("PayMethodFID", TzFieldType.Integer1m)]
		PayMethodFID,
		PayTermFID,
		PayTermID,
		[TzField("PrID", TzFieldType.Integer1m)]
		PrID,
		[TzField("tz_CreditorCurrencyFID", TzFieldType.Integer1m)]
		tz_CreditorCurrencyFID,
		[TzField("tz_CreditorPartyFID", TzFieldType.Integer1m)]
		tz_CreditorPartyFID,
		[TzField("tz_CreditorPaymentTermFID", TzFieldType.Integer1m)]
		tz_CreditorPaymentTermFID,
		[TzField("tz_CreditorPayMethodFID", TzFieldType.Integer1m)]
		tz_CreditorPayMethodFID
	}
}
