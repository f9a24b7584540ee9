namespace IxtaVik
{
	[TzSetupTable(TzTable.COATreeViewState)]
	public enum TzCOATreeViewStateFilter
	{
		COATreeViewStateID,
		All,
		ChartOfAccountsViewFID,
		COATreeViewFID,
		[TzField("COATreeViewID", TzFieldType.Integer1m)]
		COATreeViewID,
		COATreeViewIDEditItem,
		COAView,
		COAViewFID = fkfCOAViewID,
		// The state's view as the copy of a chart (SaveCoa) and the import read it: its view column.
		[TzField("fkfCOAViewID", TzFieldType.Integer1m)]
		COAViewID = 8,
		[TzField("fkfCOAViewID", TzFieldType.Integer1m)]
		fkfCOAViewID,
		ID_COATreeViewStateExpanded,
		ID_COATreeViewStateID,
		[TzField("COATreeViewID", TzFieldType.Integer1m)]
		ID_COATreeViewStateTVID,
		[TzField("fkfCOAViewID", TzFieldType.Integer1m)]
		ID_COATreeViewStateViewID,
		[TzField("IsCollapsed", TzFieldType.False)]
		IsCollapsed,
		State,
		viewFID
	}
}
