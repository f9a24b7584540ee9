namespace IxtaVik
{
	/// <summary>
	/// An item of a financial report tree: its key, its tree, its parent item (-1 for a root),
	/// its short name and whether it is a group (View 0) or a formula item (View 1). Its
	/// callers name the same columns differently.
	/// </summary>
	[TzSetupTable(TzTable.FRTreeView)]
	public enum TzFRTreeViewFilter
	{
		[TzField("FRTreeViewID", TzFieldType.Integer1m)]
		FRTreeViewID,
		PKey = FRTreeViewID,
		HeaderID = FRTreeViewID,
		tz_ID = FRTreeViewID,
		[TzField("FRTreeFID", TzFieldType.Integer1m)]
		FRTreeFID,
		TreeID = FRTreeFID,
		FormulaReportID = FRTreeFID,
		tz_FKTree = FRTreeFID,
		[TzField("ParentItemFID", TzFieldType.Integer1m)]
		ParentItemFID,
		ParentID = ParentItemFID,
		tz_ParentFID = ParentItemFID,
		[TzField("ShortName", TzFieldType.String)]
		ShortName,
		[TzField("View", TzFieldType.Integer0)]
		View,
		DataViewType = View
	}
}
