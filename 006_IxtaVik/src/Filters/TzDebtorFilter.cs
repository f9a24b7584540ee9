namespace IxtaVik
{
	[TzSetupTable(TzTable.Debtor)]
	public enum TzDebtorFilter
	{
		DebtorID,
		ID = DebtorID,
		[TzField("AccountFID", TzFieldType.Integer1m)]
		AccountFID,
		[TzField("AdrID", TzFieldType.Integer1m)]
		AdrID,
		[TzField("ceDefaultPayTermFID", TzFieldType.Integer1m)]
		ceDefaultPayTermFID,
		cePartyFID,
		GAccID,
		PartyFID,
		partyFID = PartyFID,
		PartyID,
		PayChgDate,
		PayChgUser,
		PayMethodFID,
		PayTermID,
		[TzField("PrID", TzFieldType.Integer1m)]
		PrID,
		[TzField("tz_DebtorDbCurrencyID", TzFieldType.Integer1m)]
		tz_DebtorDbCurrencyID,
		[TzField("tz_DebtorDbPaymentTermID", TzFieldType.Integer1m)]
		tz_DebtorDbPaymentTermID,
		[TzField("tz_DebtorDbPayMethodFID", TzFieldType.Integer1m)]
		tz_DebtorDbPayMethodFID,
		[TzField("tz_DebtorPartyFID", TzFieldType.Integer1m)]
		tz_DebtorPartyFID
	}
}
