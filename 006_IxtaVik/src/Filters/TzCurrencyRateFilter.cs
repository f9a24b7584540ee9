namespace IxtaVik
{
	[TzSetupTable(TzTable.CurrencyRate)]
	public enum TzCurrencyRateFilter
	{
		CurrencyRateID,
		ID = CurrencyRateID,
		CurrencyFID,
		currencyFID = CurrencyFID,
		[TzField("CurrencyRate", TzFieldType.Decimal0)]
		CurrencyRate,
		currencyRate = CurrencyRate,
		DateFrom,
		dateFrom = DateFrom,
		DateTime,
		[TzField("DocDate", TzFieldType.Date)]
		DocDate,
		DocumentDate,
		[TzField("ExchangeRate", TzFieldType.Decimal0)]
		ExchangeRate,
		ModDate,
		ModUserID,
		Rate,
		[TzField("TradeRate", TzFieldType.Decimal0)]
		TradeRate,
		[TzField("tz_CurrencyRateCurrencyFID", TzFieldType.Integer1m)]
		tz_CurrencyRateCurrencyFID,
		[TzField("tz_CurrencyRateDate", TzFieldType.Date)]
		tz_CurrencyRateDate,
		UserID,
		[TzField("validFrom", TzFieldType.Date)]
		validFrom,
		ValidFromDate
	}
}
