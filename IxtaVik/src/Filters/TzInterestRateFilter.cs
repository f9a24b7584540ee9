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
		// The rate's start and its debit and credit interest, as the interest computation reads them (the rate list names them Name1 to Name3).
		[TzField("fromDate", TzFieldType.Date)]
		fromDate,
		Name1 = fromDate,
		[TzField("debitInterest", TzFieldType.Decimal0)]
		debitInterest,
		Name2 = debitInterest,
		[TzField("creditInterest", TzFieldType.Decimal0)]
		creditInterest,
		Name3 = creditInterest
	}
}
