namespace IxtaVik
{
	/// <summary>A report of a report collection with one of its saved filters (a filter ID), in the collection's order (its ID).</summary>
	[TzSetupTable(TzTable.ReportCollectionItem)]
	public enum TzReportCollectionItemFilter
	{
		[TzField("ReportCollectionItemID", TzFieldType.Integer1m)]
		ReportCollectionItemID,
		ID = ReportCollectionItemID,
		[TzField("reportCollectionFID", TzFieldType.Integer1m)]
		reportCollectionFID,
		[TzField("reportFID", TzFieldType.Guid)]
		reportFID,
		[TzField("reportFilterFID", TzFieldType.Integer1m)]
		reportFilterFID,
		[TzField("filePath", TzFieldType.String)]
		filePath
	}
}
