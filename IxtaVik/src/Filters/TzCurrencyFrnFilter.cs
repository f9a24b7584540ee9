namespace IxtaVik
{
	[TzSetupTable(TzTable.Currency, true)]
	public enum TzCurrencyFrnFilter
	{
		IsDeleted,
		[TzField("tz_CurrencyCodePlan", TzFieldType.Integer0)]
		tz_CurrencyCodePlan,
		tz_CurrencyPrimeID
	}
}
