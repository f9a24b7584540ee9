namespace IxtaVik
{
	[TzSetupTable(TzTable.VATPeriodGroup)]
	public enum TzVATPeriodGroupFilter
	{
		ID,
		[TzField("GroupGUID", TzFieldType.Guid)]
		GroupGUID,
		Tax,
		TzVATGroupID,
		TzVATPeriodGroupID,
		TzVATPeriodID,
		[TzField("VATGroupLinks1", TzFieldType.Guid)]
		VATGroupLinks1,
		[TzField("VATPeriodFID", TzFieldType.Integer1m)]
		VATPeriodFID,
		VatPeriodFID = VATPeriodFID,
		[TzField("VATPeriodID", TzFieldType.Integer1m)]
		VATPeriodID
	}
}
