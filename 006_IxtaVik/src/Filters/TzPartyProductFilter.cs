namespace IxtaVik
{
	[TzSetupTable(TzTable.PartyProduct)]
	public enum TzPartyProductFilter
	{
		PartyProductID,
		AccountFID,
		PartyFID,
		Pos,
		ProductCode
	}
}
