namespace IxtaVik
{
	[TzSetupTable(TzTable.Debtor)]
	public enum TzDebtorFilter
	{
		[TzField("DebtorID", TzFieldType.Integer1m)]
		DebtorID,
		ID = DebtorID,
		// The debtor's own pay method, which GeneratePayment takes for one party's invoices on several pay methods.
		AccountFID = PayMethodFID,
		[TzField("AdrID", TzFieldType.Integer1m)]
		AdrID = DebtorID + 2,
		[TzField("GAccID", TzFieldType.Integer1m)]
		GAccID,
		[TzField("PartyFID", TzFieldType.Integer1m), TzJoin(TzPartyFilter.ID, TzRemoveConstraint.Auto)]
		PartyFID,
		partyFID = PartyFID,
		PartyID = PartyFID,
		cePartyFID = PartyFID,
		tz_DebtorPartyFID = PartyFID,
		[TzField("PayChgDate", TzFieldType.SqlDateMin)]
		PayChgDate,
		PayChgUser,
		[TzField("PayMethodFID", TzFieldType.Integer1m)]
		PayMethodFID,
		tz_DebtorDbPayMethodFID = PayMethodFID,
		[TzField("PayTermID", TzFieldType.Integer1m)]
		PayTermID,
		ceDefaultPayTermFID = PayTermID,
		tz_DebtorDbPaymentTermID = PayTermID,
		[TzField("PrID", TzFieldType.Integer1m)]
		PrID,
		[TzField("tz_DebtorDbCurrencyID", TzFieldType.Integer1m)]
		tz_DebtorDbCurrencyID
	}
}
