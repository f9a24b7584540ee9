namespace IxtaVik
{
	[TzSetupTable(TzTable.Currency)]
	public enum TzCurrencyFilter
	{
		[TzField("CurrencyID", TzFieldType.Integer1m)]
		CurrencyID,
		currencyID = CurrencyID,
		ID = CurrencyID,
		PKey = CurrencyID,
		ceFID = CurrencyID,
		Aac1,
		Aac2,
		[TzField("AccountFID", TzFieldType.Integer1m)]
		AccountFID,
		[TzField("AccountFIDFX", TzFieldType.Integer0)]
		AccountFIDFX,
		[TzField("AccountReceivable", TzFieldType.Integer0)]
		AccountReceivable,
		All,
		[TzField("CachedGainFID", TzFieldType.Integer1m)]
		CachedGainFID,
		[TzField("CachedLossFID", TzFieldType.Integer1m)]
		CachedLossFID,
		[TzField("CachedRate", TzFieldType.Decimal0)]
		CachedRate,
		[TzField("ceLocRoundingUnit", TzFieldType.Decimal0)]
		ceLocRoundingUnit,
		// An import finds a currency the client has by its client and ISO code (a copy of another client's defaults).
		[TzField("ClientFID", TzFieldType.Integer1m), TzCoincedenceField]
		ClientFID,
		clientFID = ClientFID,
		Client = ClientFID,
		ClientID = ClientFID,
		Instance = ClientFID,
		COAAccountIDNegative,
		COAAccountIDPositive,
		// The currency's ISO code, under the names its readers, its import (tz_CurrencyISOLabel) and the clients give it.
		[TzField("Isocode", TzFieldType.String), TzCoincedenceField]
		Isocode,
		Code = Isocode,
		Currency = Isocode,
		CurrencyCode = Isocode,
		tz_CurrencyISOLabel = Isocode,
		// The currencies' list of a chart's account item (GetCOATreeItem) names the code so.
		ShortText = Isocode,
		CurrencyFID,
		CurrencyName,
		[TzField("CurrencyUnit", TzFieldType.Decimal0)]
		CurrencyUnit,
		[TzField("CurrSwitchCode", TzFieldType.Integer0)]
		CurrSwitchCode,
		[TzField("CurrSwitchIndex", TzFieldType.Integer0)]
		CurrSwitchIndex,
		descr,
		[TzField("ExchangeRate", TzFieldType.Decimal0)]
		ExchangeRate,
		[TzField("ExchBValue", TzFieldType.Decimal0)]
		ExchBValue,
		[TzField("ExchRate", TzFieldType.Decimal0)]
		ExchRate,
		fid,
		FID = fid,
		[TzField("GainLossAccount", TzFieldType.Integer0)]
		GainLossAccount,
		Ign,
		IsMoneyAccFX,
		Iso4217Code,
		LongName,
		Name,
		// The currency's name as the currencies' import names it (its default row).
		tz_CurrencyFullName = Name,
		PID,
		PrimaryCurrency,
		[TzField("Rate", TzFieldType.Decimal1)]
		Rate,
		rate = Rate,
		tz_CurrencyCurrentRate = Rate,
		rateUnit,
		Rounding,
		ShortName,
		shortName = ShortName,
		StandardRate,
		[TzField("Symbol", TzFieldType.String)]
		Symbol,
		[TzField("tz_CurrencyBaseRate", TzFieldType.Decimal0)]
		tz_CurrencyBaseRate,
		tz_CurrencyClientFID,
		[TzField("tz_CurrencyLossGLAccountFID", TzFieldType.Integer1m)]
		tz_CurrencyLossGLAccountFID,
		[TzField("tz_CurrencyProfitGLAccountFID", TzFieldType.Integer1m)]
		tz_CurrencyProfitGLAccountFID,
		tz_CurrencyShortName,
		[TzField("Unit", TzFieldType.Decimal0)]
		Unit
	}
}
