namespace IxtaVik
{
	[TzSetupTable(TzTable.ReportCollection)]
	public enum TzReportCollectionFilter
	{
		[TzField("ReportCollectionID", TzFieldType.Integer1m)]
		ReportCollectionID,
		reportCollectionID = ReportCollectionID,
		ID = ReportCollectionID,
		[TzField("generalCaption", TzFieldType.String)]
		generalCaption,
		[TzField("name", TzFieldType.String)]
		name
	}
}
