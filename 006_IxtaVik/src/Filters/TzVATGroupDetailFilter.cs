namespace IxtaVik
{
	[TzSetupTable(TzTable.VATGroupDetail)]
	public enum TzVATGroupDetailFilter
	{
		TzVATFID,
		TzVATPeriodGroupID,
		VatFID,
		VatGroupFID,
		VATPeriodGroupFID,
		VatPeriodGroupFID = VATPeriodGroupFID
	}
}
