namespace IxtaVik
{
	[TzSetupTable(TzTable.COAView, true)]
	public enum TzCOAViewFrnFilter
	{
		ClientFID,
		clientFID = ClientFID,
		ClientID,
		COA,
		ID_COAViewClientID
	}
}
