namespace IxtaVik
{
	[TzSetupTable(TzTable.VATPeriodGroup)]
	public enum TzVATPeriodGroupFilter
	{
		ID,
		GroupGUID,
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
