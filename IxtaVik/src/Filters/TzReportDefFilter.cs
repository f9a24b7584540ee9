namespace IxtaVik
{
	public enum TzReportDefFilter
	{
		All
	}
}
