namespace IxtaVik
{
	[TzSetupTable(TzTable.COATreeViewState)]
	public enum TzCOATreeViewStateFilter
	{
		COATreeViewStateID,
		All,
		ChartOfAccountsViewFID,
		COATreeViewFID,
		COATreeViewID,
		COATreeViewIDEditItem,
		COAView,
		COAViewFID,
		COAViewID,
		fkfCOAViewID,
		ID_COATreeViewStateExpanded,
		ID_COATreeViewStateID,
		ID_COATreeViewStateTVID,
		ID_COATreeViewStateViewID,
		IsCollapsed,
		State,
		viewFID
	}
}
