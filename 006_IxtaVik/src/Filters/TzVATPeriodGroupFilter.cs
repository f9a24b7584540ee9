namespace IxtaVik
{
	[TzSetupTable(TzTable.VATPeriodGroup)]
	public enum TzVATPeriodGroupFilter
	{
		GroupGUID,
		ID,
		Tax,
		TzVATGroupID,
		TzVATPeriodGroupID,
		TzVATPeriodID,
		VATGroupLinks1,
		VATPeriodFID,
		VatPeriodFID = VATPeriodFID,
		VATPeriodID
	}
}
