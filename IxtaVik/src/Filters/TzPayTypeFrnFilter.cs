namespace IxtaVik
{
	[TzSetupTable(TzTable.PayType, true)]
	public enum TzPayTypeFrnFilter
	{
		Caption,
		IsUsedAsStandard,
		LocLanguageID
	}
}
