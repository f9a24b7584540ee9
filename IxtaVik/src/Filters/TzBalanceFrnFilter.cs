namespace IxtaVik
{
	[TzSetupTable(TzTable.Balance, true)]
	public enum TzBalanceFrnFilter
	{
		AccAreaFID,
		[TzField("accCode", TzFieldType.String)]
		accCode,
		[TzField("accName", TzFieldType.String)]
		accName,
		AccountCode,
		AccountName,
		AccountParentFID,
		AccountTypeFID,
		[TzField("accTypeFID", TzFieldType.Integer1m)]
		accTypeFID,
		// The client of the balance's fiscal year.
		[TzReference("ClientFID", TzBalanceFilter.FiscalYearFID, TzFiscalYearFilter.ClientFID)]
		ClientFID,
		// The type of the balance's account (the account statement reads the result carried forward of the balance-sheet accounts by it).
		[TzReference("DTAccTypeFID", TzBalanceFilter.AccountFID, TzAccountFilter.AccTypeFID)]
		DTAccTypeFID,
		FiscalYearID,
		[TzField("fyDateFrom", TzFieldType.Date)]
		fyDateFrom
	}
}
