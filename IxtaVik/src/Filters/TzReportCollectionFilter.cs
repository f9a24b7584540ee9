namespace IxtaVik
{
	[TzSetupTable(TzTable.ReportCollection)]
	public enum TzReportCollectionFilter
	{
		[TzField("ReportCollectionID", TzFieldType.Integer1m)]
		ReportCollectionID,
		reportCollectionID = ReportCollectionID,
		ID = ReportCollectionID,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		[TzField("generalCaption", TzFieldType.String)]
		generalCaption,
		[TzField("name", TzFieldType.String)]
		name,
		[TzField("repLanguageFID", TzFieldType.Integer1m)]
		repLanguageFID
	}
}
