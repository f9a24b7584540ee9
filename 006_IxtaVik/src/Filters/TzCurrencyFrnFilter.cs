namespace IxtaVik
{
	[TzSetupTable(TzTable.Currency, true)]
	public enum TzCurrencyFrnFilter
	{
		IsDeleted,
		tz_CurrencyCodePlan,
		tz_CurrencyPrimeID
	}
}
