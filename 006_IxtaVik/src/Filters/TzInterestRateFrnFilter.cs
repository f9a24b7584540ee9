namespace IxtaVik
{
	[TzSetupTable(TzTable.InterestRate, true)]
	public enum TzInterestRateFrnFilter
	{
		ClientFID,
		clientFID = ClientFID,
		ClientID,
		IntRateName
	}
}
