namespace IxtaVik
{
	[TzSetupTable(TzTable.Debtor)]
	public enum TzDebtorFilter
	{
		DebtorID,
		ID = DebtorID,
		AccountFID,
		AdrID,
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
		PrID,
		tz_DebtorDbCurrencyID,
		tz_DebtorDbPaymentTermID,
		tz_DebtorDbPayMethodFID,
		tz_DebtorPartyFID
	}
}
