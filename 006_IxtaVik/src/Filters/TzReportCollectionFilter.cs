namespace IxtaVik
{
	public enum TzReportCollectionFilter
	{
		generalCaption,
		ID,
		name,
		ReportCollectionID,
		reportCollectionID = ReportCollectionID
	}
}
