namespace IxtaVik
{
	[TzSetupTable(TzTable.Balance, true)]
	public enum TzBalanceFrnFilter
	{
		AccAreaFID,
		accCode,
		accName,
		AccountCode,
		AccountName,
		AccountParentFID,
		AccountTypeFID,
		accTypeFID,
		ClientFID,
		DTAccTypeFID,
		FiscalYearID,
		fyDateFrom
	}
}
