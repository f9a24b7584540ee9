namespace IxtaVik
{
	[TzSetupTable(TzTable.CounterDetail)]
	public enum TzCounterDetailFilter
	{
		Aac,
		AccountFID,
		AccountingFID,
		Blocked,
		cdfID,
		COATreeViewFID,
		COATreeViewIDCOATreeViewAccount,
		COATreeViewIDCOATreeViewHeader,
		CounterDetailHeaderFID,
		CounterDetailID,
		CounterFID,
		CounterLevel,
		CounterpartFID,
		IncludeExclude,
		State
	}
}
