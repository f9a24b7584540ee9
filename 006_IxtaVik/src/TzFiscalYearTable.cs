namespace IxtaVik
{
	public enum TzFiscalYearTable
	{
		BaseName
	}
}
