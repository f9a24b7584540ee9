namespace IxtaVik
{
	[TzSetupTable(TzTable.IsDefault, true)]
	public enum TzIsDefaultFrnFilter
	{
		[TzField("CurrencyCode", TzFieldType.String)]
		CurrencyCode,
		CurrencyName,
		CurrencySymbol,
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
