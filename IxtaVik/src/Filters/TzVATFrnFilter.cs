namespace IxtaVik
{
	[TzSetupTable(TzTable.Vat, true)]
	public enum TzVATFrnFilter
	{
		// The code of the VAT code's account.
		[TzReference("AccountCode", TzVATFilter.AccountFID, TzAccountFilter.Code)]
		AccountCode,
		[TzField("AccountFID", TzFieldType.Integer1m)]
		AccountFID,
		ClearingAccountCode,
		// The VAT code's code and text, as the VAT control report selects them.
		[TzReference("Code", TzVATFilter.VatID, TzVATFilter.Code)]
		Code,
		[TzReference("Text", TzVATFilter.VatID, TzVATFilter.Description)]
		Description,
		Text = Description,
		DeviatingAccountCode,
		[TzField("enumDatum", TzFieldType.Date)]
		enumDatum,
		Fkey_VATPeriod,
		[TzField("IgnoreDiv", TzFieldType.Decimal0)]
		IgnoreDiv,
		[TzField("IsInclusive", TzFieldType.False)]
		IsInclusive,
		// Whether the VAT code is input tax, as its last rate says (VatSave keeps it as the rate's Rate2).
		[TzField("IsInputTax", TzFieldType.False)]
		[TzReference("IsInputTax", "CAST((SELECT TOP 1 R.[Rate2] FROM [VATRate] R WHERE R.[VatFID] = <?> ORDER BY R.[VATPeriodFID] DESC) AS bit)", TzVATFilter.VatID, TzVATFilter.VatID)]
		IsInputTax,
		[TzField("Quote", TzFieldType.Decimal0)]
		Quote,
		// The VAT code's rate in the VAT period the parameter Language gives (as its callers set it).
		[TzField("Rate", TzFieldType.Decimal0)]
		[TzReference("Rate", "(SELECT TOP 1 R.[Rate] FROM [VATRate] R WHERE R.[VatFID] = <?> AND R.[VATPeriodFID] = @Language)", TzVATFilter.VatID, TzVATFilter.VatID)]
		Rate,
		// The VAT control report's percentage is the rate.
		Percent = Rate,
		[TzField("Recoverable", TzFieldType.False)]
		Recoverable,
		ReversedChargeRate,
		TaxAccountCode,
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
		// The VAT code's last VAT period with a rate (the VAT code report lists the codes of the current period on).
		[TzReference("VATPeriod", "(SELECT TOP 1 R.[VATPeriodFID] FROM [VATRate] R WHERE R.[VatFID] = <?> ORDER BY R.[VATPeriodFID] DESC)", TzVATFilter.VatID, TzVATFilter.VatID)]
		VATPeriod,
		[TzReference("VATPeriodFID", "(SELECT TOP 1 R.[VATPeriodFID] FROM [VATRate] R WHERE R.[VatFID] = <?> AND R.[VATPeriodFID] = @Language)", TzVATFilter.VatID, TzVATFilter.VatID)]
		VATPeriodFID,
		VatPeriodFID = VATPeriodFID,
		VATPeriodID,
		VatPeriodID = VATPeriodID,
		[TzField("VatQuote", TzFieldType.Decimal0)]
		VatQuote
	}
}
