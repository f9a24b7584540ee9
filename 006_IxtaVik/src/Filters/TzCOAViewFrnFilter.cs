namespace IxtaVik
{
	[TzSetupTable(TzTable.COAView, true)]
	public enum TzCOAViewFrnFilter
	{
		// The client of the view's chart.
		[TzReference("ClientFID", TzCOAViewFilter.COAFID, TzCOAFilter.ClientFID)]
		ClientFID,
		clientFID = ClientFID,
		ClientID,
		COA,
		ID_COAViewClientID
	}
}
