namespace IxtaVik
{
	[TzSetupTable(TzTable.VATGroupDetail, true)]
	public enum TzVATGroupDetailFrnFilter
	{
		ClientFID,
		GroupCode,
		[TzField("InvariantCode", TzFieldType.String)]
		InvariantCode,
		PercentageOfTax,
		TzClientID,
		TzVATGroupFID,
		[TzField("TzVATPeriodID", TzFieldType.Integer1m)]
		TzVATPeriodID,
		[TzField("VatCode", TzFieldType.String)]
		VatCode,
		VATCoefficient,
		VatDescription,
		VATDetailUsed,
		VATGroupPeriodFID,
		vatGroupType,
		VATPeriodFID,
		VatPeriodFID = VATPeriodFID,
		[TzField("VatPeriodGroupCode", TzFieldType.String)]
		VatPeriodGroupCode,
		VatPeriodID,
		VATValue
	}
}
