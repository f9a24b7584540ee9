namespace IxtaVik
{
	[TzSetupTable(TzTable.CriteriaField)]
	public enum TzCriteriaFieldFilter
	{
		[TzField("CriteriaFieldID", TzFieldType.Integer1m)]
		ID,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		Client_FID = ClientFID,
		Dataview_FID,
		[TzField("dataViewID", TzFieldType.Guid)]
		DataViewId,
		Empty,
		[TzField("firstValue", TzFieldType.String)]
		FirstValue,
		[TzField("itemFID", TzFieldType.Integer0)]
		ItemFID,
		[TzField("lastValue", TzFieldType.String)]
		LastValue,
		[TzField("singleValue", TzFieldType.String)]
		SingleValue,
		[TzField("FiscalYearFID", TzFieldType.Integer1m)]
		FiscalYearFID,
		FiscalYear_FID = FiscalYearFID,
		Number
	}
}
