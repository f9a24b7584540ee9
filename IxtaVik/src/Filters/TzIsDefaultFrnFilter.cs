namespace IxtaVik
{
	[TzSetupTable(TzTable.IsDefault, true)]
	public enum TzIsDefaultFrnFilter
	{
		[TzField("CurrencyCode", TzFieldType.String)]
		CurrencyCode,
		CurrencyName,
		CurrencySymbol,
		// The client's default country (IsDefaultCountryFID, the client's defCountryFID), as the payment order's record reads it.
		[TzReference("defCountryFID", "IsNull(<?>, -1)", TzIsDefaultFilter.ID, TzIsDefaultFilter.IsDefaultCountryFID)]
		defCountryFID,
		// Whether a direct debit names a debtor invoice by its free number: no setting holds it, so off.
		[TzField("useDebtorFreeInvoiceNum", TzFieldType.False)]
		useDebtorFreeInvoiceNum,
		IsDefaultFlag,
		[TzField("IsDefaultPaymentTermFID", TzFieldType.Integer1m)]
		IsDefaultPaymentTermFID,
		JoinExpIncAccountFID,
		JoinExpIncSelfProductionAccountFID,
		[TzField("JoinFixedStockAccountFID", TzFieldType.String)]
		JoinFixedStockAccountFID,
		JoinTransaction29XAccountFID
	}
}
