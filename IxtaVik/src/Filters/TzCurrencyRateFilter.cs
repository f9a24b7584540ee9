namespace IxtaVik
{
	[TzSetupTable(TzTable.CurrencyRate)]
	public enum TzCurrencyRateFilter
	{
		[TzField("CurrencyRateID", TzFieldType.Integer1m)]
		CurrencyRateID,
		ID = CurrencyRateID,
		[TzField("CurrencyFID", TzFieldType.Integer1m)]
		CurrencyFID,
		currencyFID = CurrencyFID,
		tz_CurrencyRateCurrencyFID = CurrencyFID,
		[TzField("Rate", TzFieldType.Decimal0)]
		Rate,
		CurrencyRate = Rate,
		currencyRate = Rate,
		ExchangeRate = Rate,
		TradeRate = Rate,
		[TzField("DateFrom", TzFieldType.Date)]
		DateFrom,
		dateFrom = DateFrom,
		DateTime = DateFrom,
		DocDate = DateFrom,
		DocumentDate = DateFrom,
		tz_CurrencyRateDate = DateFrom,
		validFrom = DateFrom,
		ValidFromDate = DateFrom,
		[TzField("ModDate", TzFieldType.DateTime)]
		ModDate,
		[TzField("ModUserID", TzFieldType.Integer1m)]
		ModUserID,
		UserID = ModUserID
	}
}
