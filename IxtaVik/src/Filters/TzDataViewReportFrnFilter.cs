namespace IxtaVik
{
	[TzSetupTable(TzTable.DataViewReport, true)]
	public enum TzDataViewReportFrnFilter
	{
		LanguageFID
	}
}
