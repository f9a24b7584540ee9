namespace IxtaVik
{
	[TzSetupTable(TzTable.Debtor)]
	public enum TzDebtorFilter
	{
		AccountFID,
		AdrID,
		ceDefaultPayTermFID,
		cePartyFID,
		DebtorID,
		GAccID,
		ID,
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
