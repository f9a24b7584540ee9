namespace IxtaVik
{
	public enum TzReportDefFrnFilter
	{
		All
	}
}
