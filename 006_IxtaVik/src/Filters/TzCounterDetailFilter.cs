namespace IxtaVik
{
	[TzSetupTable(TzTable.CounterDetail)]
	public enum TzCounterDetailFilter
	{
		CounterDetailID,
		Aac,
		AccountFID,
		[TzField("AccountingFID", TzFieldType.Integer1m)]
		AccountingFID,
		Blocked,
		[TzField("cdfID", TzFieldType.Integer1m)]
		cdfID,
		COATreeViewFID,
		COATreeViewIDCOATreeViewAccount,
		COATreeViewIDCOATreeViewHeader,
		CounterDetailHeaderFID,
		CounterFID,
		CounterLevel,
		[TzField("CounterpartFID", TzFieldType.Integer1m)]
		CounterpartFID,
		[TzField("IncludeExclude", TzFieldType.False)]
		IncludeExclude,
		State
	}
}
