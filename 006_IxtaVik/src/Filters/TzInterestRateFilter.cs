namespace IxtaVik
{
	[TzSetupTable(TzTable.InterestRate)]
	public enum TzInterestRateFilter
	{
		InterestFID,
		Name1,
		Name2,
		Name3,
		[TzField("PKey", TzFieldType.Integer1m)]
		PKey,
		[TzField("tz_FKInterest", TzFieldType.Integer0)]
		tz_FKInterest
	}
}
