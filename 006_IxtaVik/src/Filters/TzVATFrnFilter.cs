namespace IxtaVik
{
	[TzSetupTable(TzTable.Vat, true)]
	public enum TzVATFrnFilter
	{
		AccountCode,
		AccountFID,
		ClearingAccountCode,
		Code,
		Description,
		DeviatingAccountCode,
		enumDatum,
		Fkey_VATPeriod,
		IgnoreDiv,
		IsInclusive,
		IsInputTax,
		Percent,
		Quote,
		Rate,
		Recoverable,
		ReversedChargeRate,
		TaxAccountCode,
		Text,
		TzVATPeriodFID,
		TzVATRate,
		VatAccountFID,
		VATExt,
		VatPercent,
		VatPerID,
		VATPeriod,
		VATPeriodFID,
		VatPeriodFID = VATPeriodFID,
		VATPeriodID,
		VatPeriodID = VATPeriodID,
		VatQuote
	}
}
