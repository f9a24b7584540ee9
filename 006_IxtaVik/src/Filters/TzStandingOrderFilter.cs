namespace IxtaVik
{
	[TzSetupTable(TzTable.StandingOrder)]
	public enum TzStandingOrderFilter
	{
		ID,
		ClientID,
		ClientId = ClientID,
		IsDebit,
		StartDate
	}
}
