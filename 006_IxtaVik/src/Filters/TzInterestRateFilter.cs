namespace IxtaVik
{
	[TzSetupTable(TzTable.InterestRate)]
	public enum TzInterestRateFilter
	{
		InterestFID,
		Name1,
		Name2,
		Name3,
		PKey,
		tz_FKInterest
	}
}
