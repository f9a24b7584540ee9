namespace IxtaVik
{
	[TzSetupTable(TzTable.CurrencyRate, true)]
	public enum TzCurrencyRateFrnFilter
	{
		// The client of the rate's currency.
		[TzReference("ClientFID", TzCurrencyRateFilter.CurrencyFID, TzCurrencyFilter.ClientFID)]
		ClientFID,
		ClientID = ClientFID,
		Currency,
		CurrencyCode,
		CurrencyFlt,
		FY,
		TradeRateHistoric
	}
}
