namespace IxtaVik
{
	[TzSetupTable(TzTable.CurrencyRate)]
	public enum TzCurrencyRateFilter
	{
		CurrencyFID,
		currencyFID = CurrencyFID,
		CurrencyRate,
		currencyRate = CurrencyRate,
		CurrencyRateID,
		DateFrom,
		dateFrom = DateFrom,
		DateTime,
		DocDate,
		DocumentDate,
		ExchangeRate,
		ID,
		ModDate,
		ModUserID,
		Rate,
		TradeRate,
		tz_CurrencyRateCurrencyFID,
		tz_CurrencyRateDate,
		UserID,
		validFrom,
		ValidFromDate
	}
}
