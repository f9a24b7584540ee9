namespace IxtaVik
{
	[TzSetupTable(TzTable.PartyProduct, true)]
	public enum TzPartyProductFrnFilter
	{
		ProductCaption,
		ProductFID
	}
}
