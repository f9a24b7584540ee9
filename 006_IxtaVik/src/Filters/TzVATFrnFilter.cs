namespace IxtaVik
{
	[TzSetupTable(TzTable.Vat, true)]
	public enum TzVATFrnFilter
	{
		AccountCode,
		[TzField("AccountFID", TzFieldType.Integer1m)]
		AccountFID,
		ClearingAccountCode,
		Code,
		Description,
		DeviatingAccountCode,
		[TzField("enumDatum", TzFieldType.Date)]
		enumDatum,
		Fkey_VATPeriod,
		[TzField("IgnoreDiv", TzFieldType.Decimal0)]
		IgnoreDiv,
		IsInclusive,
		[TzField("IsInputTax", TzFieldType.False)]
		IsInputTax,
		Percent,
		Quote,
		[TzField("Rate", TzFieldType.Decimal0)]
		Rate,
		[TzField("Recoverable", TzFieldType.False)]
		Recoverable,
		ReversedChargeRate,
		TaxAccountCode,
		Text,
		[TzField("TzVATPeriodFID", TzFieldType.Integer1m)]
		TzVATPeriodFID,
		[TzField("TzVATRate", TzFieldType.Decimal0)]
		TzVATRate,
		[TzField("VatAccountFID", TzFieldType.Integer1m)]
		VatAccountFID,
		[TzField("VATExt", TzFieldType.String)]
		VATExt,
		[TzField("VatPercent", TzFieldType.Decimal0)]
		VatPercent,
		VatPerID,
		VATPeriod,
		VATPeriodFID,
		VatPeriodFID = VATPeriodFID,
		VATPeriodID,
		VatPeriodID = VATPeriodID,
		[TzField("VatQuote", TzFieldType.Decimal0)]
		VatQuote
	}
}
