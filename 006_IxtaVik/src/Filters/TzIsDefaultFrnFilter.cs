namespace IxtaVik
{
	[TzSetupTable(TzTable.IsDefault, true)]
	public enum TzIsDefaultFrnFilter
	{
		CurrencyCode,
		CurrencyName,
		CurrencySymbol,
		IsDefaultFlag,
		IsDefaultPaymentTermFID,
		JoinExpIncAccountFID,
		JoinExpIncSelfProductionAccountFID,
		JoinFixedStockAccountFID,
		JoinTransaction29XAccountFID
	}
}
