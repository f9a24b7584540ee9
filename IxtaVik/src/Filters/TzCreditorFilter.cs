namespace IxtaVik
{
	[TzSetupTable(TzTable.Creditor)]
	public enum TzCreditorFilter
	{
		[TzField("CreditorID", TzFieldType.Integer1m)]
		CreditorID,
		ID = CreditorID,
		// The creditor's own pay method, which GeneratePayment takes for one party's invoices on several pay methods.
		AccountFID = PayMethodFID,
		[TzField("AdrID", TzFieldType.Integer1m)]
		AdrID = CreditorID + 2,
		[TzField("DefaultAccountFID", TzFieldType.Integer1m)]
		DefaultAccountFID,
		[TzField("GAccID", TzFieldType.Integer1m)]
		GAccID,
		[TzField("InvoiceID", TzFieldType.Guid)]
		InvoiceID,
		[TzField("PartyFID", TzFieldType.Integer1m), TzJoin(TzPartyFilter.ID, TzRemoveConstraint.Auto)]
		PartyFID,
		partyFID = PartyFID,
		PartyID = PartyFID,
		cePartyFID = PartyFID,
		tz_CreditorPartyFID = PartyFID,
		[TzField("PayChgDate", TzFieldType.SqlDateMin)]
		PayChgDate,
		PayChgUser,
		[TzField("PayMethodFID", TzFieldType.Integer1m)]
		PayMethodFID,
		tz_CreditorPayMethodFID = PayMethodFID,
		[TzField("PayTermFID", TzFieldType.Integer1m)]
		PayTermFID,
		ceDefaultPayTermFID = PayTermFID,
		tz_CreditorPaymentTermFID = PayTermFID,
		[TzField("PayTermID", TzFieldType.Integer1m)]
		PayTermID,
		[TzField("PrID", TzFieldType.Integer1m)]
		PrID,
		[TzField("tz_CreditorCurrencyFID", TzFieldType.Integer1m)]
		tz_CreditorCurrencyFID
	}
}
