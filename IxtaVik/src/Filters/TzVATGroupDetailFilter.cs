namespace IxtaVik
{
	[TzSetupTable(TzTable.VATGroupDetail)]
	public enum TzVATGroupDetailFilter
	{
		[TzField("VATGroupDetailID", TzFieldType.Integer1m)]
		ID,
		[TzField("TzVATFID", TzFieldType.Integer1m)]
		TzVATFID,
		TzVATPeriodGroupID,
		[TzField("VatFID", TzFieldType.Integer1m)]
		VatFID,
		[TzField("VatGroupFID", TzFieldType.Integer1m)]
		VatGroupFID,
		[TzField("VATPeriodGroupFID", TzFieldType.Integer1m)]
		VATPeriodGroupFID,
		VatPeriodGroupFID = VATPeriodGroupFID
	}
}
