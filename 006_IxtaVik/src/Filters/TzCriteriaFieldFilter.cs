namespace IxtaVik
{
	[TzSetupTable(TzTable.CriteriaField)]
	public enum TzCriteriaFieldFilter
	{
		Client_FID,
		ClientFID,
		Dataview_FID,
		DataViewId,
		Empty,
		FiscalYear_FID,
		FiscalYearFID,
		Number
	}
}
