namespace IxtaVik
{
	[TzSetupTable(TzTable.Bank, true)]
	public enum TzBankFrnFilter
	{
		CountryCode,
		name
	}
}
