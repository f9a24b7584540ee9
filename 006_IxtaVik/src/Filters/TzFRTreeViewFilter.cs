namespace IxtaVik
{
	[TzSetupTable(TzTable.FRTreeView)]
	public enum TzFRTreeViewFilter
	{
		DataViewType,
		FormulaReportID,
		FRTreeFID,
		HeaderID,
		ParentID,
		PKey,
		ShortName,
		TreeID,
		tz_FKTree,
		tz_ID,
		tz_ParentFID,
		View
	}
}
