namespace IxtaVik
{
	[TzSetupTable(TzTable.VATRate)]
	public enum TzVATRateFilter
	{
		AccountID,
		COAAccountTemplateID,
		IsInputTax,
		Rate,
		Rate1,
		Rate2,
		Rate3,
		TzVATFID,
		TzVATPeriod,
		TzVATQuote,
		TzVATRate,
		VATCatID,
		VatFID,
		VATFID = VatFID,
		VATID,
		VATPeriodFID,
		VatPeriodFID = VATPeriodFID,
		VATPeriodID
	}
}
