namespace IxtaVik
{
	[TzSetupTable(TzTable.COAView, true)]
	public enum TzCOAViewFrnFilter
	{
		// The client of the view's chart.
		[TzReference("ClientFID", TzCOAViewFilter.COAFID, TzCOAFilter.ClientFID)]
		ClientFID,
		clientFID = ClientFID,
		// The chart's list (GetCoa) selects its views by ClientID.
		ClientID = ClientFID,
		COA,
		ID_COAViewClientID
	}
}
