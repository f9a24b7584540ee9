namespace IxtaVik
{
	[TzSetupTable(TzTable.VATGroupDetail, true)]
	public enum TzVATGroupDetailFrnFilter
	{
		ClientFID,
		GroupCode,
		InvariantCode,
		PercentageOfTax,
		TzClientID,
		TzVATGroupFID,
		TzVATPeriodID,
		VatCode,
		VATCoefficient,
		VatDescription,
		VATDetailUsed,
		VATGroupPeriodFID,
		vatGroupType,
		VATPeriodFID,
		VatPeriodFID = VATPeriodFID,
		VatPeriodGroupCode,
		VatPeriodID,
		VATValue
	}
}
