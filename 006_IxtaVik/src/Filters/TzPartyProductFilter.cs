namespace IxtaVik
{
	[TzSetupTable(TzTable.PartyProduct)]
	public enum TzPartyProductFilter
	{
		PartyProductID,
		[TzField("AccountFID", TzFieldType.Integer1m)]
		AccountFID,
		PartyFID,
		Pos,
		ProductCode
	}
}
