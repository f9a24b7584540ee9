namespace IxtaVik
{
	[TzSetupTable(TzTable.FRTreeView)]
	public enum TzFRTreeViewFilter
	{
		[TzField("DataViewType", TzFieldType.Integer0)]
		DataViewType,
		FormulaReportID,
		FRTreeFID,
		HeaderID,
		[TzField("ParentID", TzFieldType.Integer1m)]
		ParentID,
		PKey,
		[TzField("ShortName", TzFieldType.String)]
		ShortName,
		[TzField("TreeID", TzFieldType.Integer1m)]
		TreeID,
		[TzField("tz_FKTree", TzFieldType.Integer0)]
		tz_FKTree,
		tz_ID,
		[TzField("tz_ParentFID", TzFieldType.Integer1m)]
		tz_ParentFID,
		[TzField("View", TzFieldType.Integer0)]
		View
	}
}
