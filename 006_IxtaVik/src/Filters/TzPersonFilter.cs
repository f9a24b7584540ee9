namespace IxtaVik
{
	[TzSetupTable(TzTable.Person)]
	public enum TzPersonFilter
	{
		PersonID,
		Declaration,
		PartyFID,
		PersonRole,
		PersonType
	}
}
