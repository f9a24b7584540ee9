namespace IxtaVik
{
	[TzSetupTable(TzTable.InterestRate, true)]
	public enum TzInterestRateFrnFilter
	{
		// The client of the rate's interest.
		[TzReference("ClientFID", TzInterestRateFilter.InterestFID, TzInterestFilter.ClientFID)]
		ClientFID,
		clientFID = ClientFID,
		ClientID = ClientFID,
		IntRateName
	}
}
