namespace IxtaVik
{
	[TzSetupTable(TzTable.COATreeViewState, true)]
	public enum TzCOATreeViewStateFrnFilter
	{
		Aac,
		accAreaFID,
		AccountAreaFrn,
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
