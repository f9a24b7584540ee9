namespace IxtaVik
{
	[TzSetupTable(TzTable.COATreeViewState, true)]
	public enum TzCOATreeViewStateFrnFilter
	{
		// The area and the chart of the state's item.
		[TzReference("Aac", TzCOATreeViewStateFilter.COATreeViewID, TzCOATreeViewFilter.AccAreaFID)]
		Aac,
		accAreaFID,
		AccountAreaFrn,
		[TzReference("ChartID", TzCOATreeViewStateFilter.COATreeViewID, TzCOATreeViewFilter.CoaFID)]
		ChartID,
		ChartOfAccountsFrn,
		ClientFID,
		ClientID,
		coaFID,
		COAFID = coaFID,
		ID_COATreeViewStateFrnTVCOAID,
		ID_COATreeViewStateFrnViewCOAID,
		isGroup,
		Seqnr,
		tccAccAreaID
	}
}
