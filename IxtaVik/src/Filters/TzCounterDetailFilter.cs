namespace IxtaVik
{
	[TzSetupTable(TzTable.CounterDetail)]
	public enum TzCounterDetailFilter
	{
		// The detail's key as SetCOACounter and TzCounterDetailManager read it (counterDetID).
		[TzField("counterDetID", TzFieldType.Integer1m)]
		CounterDetailID,
		Aac,
		AccountFID,
		[TzField("AccountingFID", TzFieldType.Integer1m)]
		AccountingFID,
		COATreeViewFID,
		// The counted item and its counter as SetCOACounter writes them and the counter item (COACounterItem) reads them.
		cdfID = COATreeViewFID,
		COATreeViewIDCOATreeViewAccount,
		COATreeViewIDCOATreeViewHeader,
		CounterFID,
		CounterDetailHeaderFID = CounterFID,
		CounterLevel,
		[TzField("CounterpartFID", TzFieldType.Integer1m)]
		CounterpartFID,
		[TzField("IncludeExclude", TzFieldType.False)]
		IncludeExclude,
		// SetCOACounter: an included item is Blocked.
		Blocked = IncludeExclude,
		State
	}
}
