namespace IxtaVik
{
	[TzSetupTable(TzTable.CounterDetail)]
	public enum TzCounterDetailFilter
	{
		CounterDetailID,
		Aac,
		AccountFID,
		AccountingFID,
		Blocked,
		cdfID,
		COATreeViewFID,
		COATreeViewIDCOATreeViewAccount,
		COATreeViewIDCOATreeViewHeader,
		CounterDetailHeaderFID,
		CounterFID,
		CounterLevel,
		CounterpartFID,
		IncludeExclude,
		State
	}
}
