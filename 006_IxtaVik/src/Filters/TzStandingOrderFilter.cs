namespace IxtaVik
{
	[TzSetupTable(TzTable.StandingOrder)]
	public enum TzStandingOrderFilter
	{
		ClientID,
		ClientId = ClientID,
		ID,
		IsDebit,
		StartDate
	}
}
