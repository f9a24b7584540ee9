namespace IxtaVik
{
	[TzSetupTable(TzTable.CurrencyRate)]
	public enum TzCurrencyRateFilter
	{
		CurrencyRateID,
		ID = CurrencyRateID,
		CurrencyFID,
		currencyFID = CurrencyFID,
		CurrencyRate,
		currencyRate = CurrencyRate,
		DateFrom,
		dateFrom = DateFrom,
		DateTime,
		DocDate,
		DocumentDate,
		ExchangeRate,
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
