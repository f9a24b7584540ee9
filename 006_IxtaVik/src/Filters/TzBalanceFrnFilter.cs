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
		ClientFID,
		DTAccTypeFID,
		FiscalYearID,
		[TzField("fyDateFrom", TzFieldType.Date)]
		fyDateFrom
	}
}
