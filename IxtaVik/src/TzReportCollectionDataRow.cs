namespace IxtaVik
{
	/// <summary>A row of a report collection (the reports printed together by the automation).</summary>
	[TzTableName(TzTable.ReportCollection)]
	public class TzReportCollectionDataRow : TzDataRow
	{
	}
}
