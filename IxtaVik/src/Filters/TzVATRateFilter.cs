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
		[TzField("TzVATQuote", TzFieldType.Decimal0)]
		TzVATQuote,
		[TzField("TzVATRate", TzFieldType.Decimal0)]
		TzVATRate,
		VATCatID,
		// The rate's VAT code and VAT period (their rates go with them), as the import, the saves and the reports spell them.
		[TzField("VatFID", TzFieldType.Integer1m), TzJoin(TzVATFilter.VatID, TzRemoveConstraint.Auto)]
		VatFID,
		VATFID = VatFID,
		VATID = VatFID,
		TzVATFID = VatFID,
		[TzField("VATPeriodFID", TzFieldType.Integer1m), TzJoin(TzVATPeriodFilter.ID, TzRemoveConstraint.Auto)]
		VATPeriodFID,
		VatPeriodFID = VATPeriodFID,
		VATPeriodID = VATPeriodFID,
		TzVATPeriod = VATPeriodFID
	}
}
