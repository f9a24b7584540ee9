namespace IxtaVik
{
	[TzSetupTable(TzTable.CriteriaField)]
	public enum TzCriteriaFieldFilter
	{
		ClientFID,
		Client_FID = ClientFID,
		Dataview_FID,
		DataViewId,
		Empty,
		FiscalYearFID,
		FiscalYear_FID = FiscalYearFID,
		Number
	}
}
