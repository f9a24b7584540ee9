namespace IxtaVik
{
	[TzSetupTable(TzTable.Person)]
	public enum TzPersonFilter
	{
		PersonID,
		Declaration,
		[TzField("PartyFID", TzFieldType.Integer1m)]
		PartyFID,
		[TzField("PersonRole", TzFieldType.Integer0)]
		PersonRole,
		PersonType
	}
}
