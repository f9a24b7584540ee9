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
		[TzField("COAViewFID", TzFieldType.Integer1m)]
		COAViewFID,
		[TzField("COAViewID", TzFieldType.Integer1m)]
		COAViewID,
		[TzField("fkfCOAViewID", TzFieldType.Integer1m)]
		fkfCOAViewID,
		ID_COATreeViewStateExpanded,
		ID_COATreeViewStateID,
		[TzField("ID_COATreeViewStateTVID", TzFieldType.Integer1m)]
		ID_COATreeViewStateTVID,
		[TzField("ID_COATreeViewStateViewID", TzFieldType.Integer1m)]
		ID_COATreeViewStateViewID,
		[TzField("IsCollapsed", TzFieldType.False)]
		IsCollapsed,
		State,
		viewFID
	}
}
