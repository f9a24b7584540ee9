namespace IxtaVik
{
	[TzSetupTable(TzTable.CurrencyRate, true)]
	public enum TzCurrencyRateFrnFilter
	{
		ClientFID,
		ClientID,
		Currency,
		CurrencyCode,
		CurrencyFlt,
		FY,
		TradeRateHistoric
	}
}
