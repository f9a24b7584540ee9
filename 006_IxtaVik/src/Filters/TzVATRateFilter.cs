namespace IxtaVik
{
	[TzSetupTable(TzTable.VATRate)]
	public enum TzVATRateFilter
	{
		[TzField("VATRateID", TzFieldType.Integer1m)]
		ID,
		[TzField("AccountID", TzFieldType.Integer1m)]
		AccountID,
		COAAccountTemplateID,
		IsInputTax,
		Rate,
		Rate1,
		Rate2,
		Rate3,
		[TzField("TzVATFID", TzFieldType.Integer1m)]
		TzVATFID,
		[TzField("TzVATPeriod", TzFieldType.Integer0)]
		TzVATPeriod,
		[TzField("TzVATQuote", TzFieldType.Decimal0)]
		TzVATQuote,
		[TzField("TzVATRate", TzFieldType.Decimal0)]
		TzVATRate,
		VATCatID,
		VatFID,
		VATFID = VatFID,
		[TzField("VATID", TzFieldType.Integer1m)]
		VATID,
		VATPeriodFID,
		VatPeriodFID = VATPeriodFID,
		[TzField("VATPeriodID", TzFieldType.Integer1m)]
		VATPeriodID
	}
}
