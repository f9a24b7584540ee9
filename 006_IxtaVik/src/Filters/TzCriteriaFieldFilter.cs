namespace IxtaVik
{
	[TzSetupTable(TzTable.CriteriaField)]
	public enum TzCriteriaFieldFilter
	{
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		Client_FID = ClientFID,
		Dataview_FID,
		DataViewId,
		Empty,
		[TzField("FiscalYearFID", TzFieldType.Integer1m)]
		FiscalYearFID,
		FiscalYear_FID = FiscalYearFID,
		Number
	}
}
