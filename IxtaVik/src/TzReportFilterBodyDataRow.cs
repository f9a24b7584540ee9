namespace IxtaVik
{
	/// <summary>A row of a report filter's body (table ReportFilterBody).</summary>
	[TzTableName(TzTable.ReportFilterBody)]
	public class TzReportFilterBodyDataRow : TzDataRow
	{
	}
}
