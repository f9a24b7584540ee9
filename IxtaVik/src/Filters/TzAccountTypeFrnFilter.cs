namespace IxtaVik
{
	[TzSetupTable(TzTable.AccountType, true)]
	public enum TzAccountTypeFrnFilter
	{
		Name,
		name = Name
	}
}
