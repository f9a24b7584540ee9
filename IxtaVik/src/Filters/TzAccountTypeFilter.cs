namespace IxtaVik
{
	[TzSetupTable(TzTable.AccountType)]
	public enum TzAccountTypeFilter
	{
		AccountTypeID,
		creditDebit
	}
}
