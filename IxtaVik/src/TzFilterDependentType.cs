namespace IxtaVik
{
	public enum TzFilterDependentType
	{
		Client,
		FiscalYear
	}
}
