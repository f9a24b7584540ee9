namespace IxtaVik
{
	public enum TzReportNameEnum
	{
		CollectionOutROOO
	}
}
