namespace IxtaVik
{
	[TzSetupTable(TzTable.InterestRate)]
	public enum TzInterestRateFilter
	{
		[TzField("PKey", TzFieldType.Integer1m)]
		PKey,
		[TzField("InterestFID", TzFieldType.Integer1m)]
		InterestFID,
		tz_FKInterest = InterestFID,
		Name1,
		Name2,
		Name3
	}
}
