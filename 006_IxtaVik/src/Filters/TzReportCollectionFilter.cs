namespace IxtaVik
{
	public enum TzReportCollectionFilter
	{
		ReportCollectionID,
		reportCollectionID = ReportCollectionID,
		ID = ReportCollectionID,
		generalCaption,
		name
	}
}
