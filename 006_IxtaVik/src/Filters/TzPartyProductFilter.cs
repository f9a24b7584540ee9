namespace IxtaVik
{
	[TzSetupTable(TzTable.PartyProduct)]
	public enum TzPartyProductFilter
	{
		AccountFID,
		PartyFID,
		PartyProductID,
		Pos,
		ProductCode
	}
}
