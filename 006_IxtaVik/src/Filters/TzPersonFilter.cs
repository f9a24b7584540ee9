namespace IxtaVik
{
	[TzSetupTable(TzTable.Person)]
	public enum TzPersonFilter
	{
		Declaration,
		PartyFID,
		PersonID,
		PersonRole,
		PersonType
	}
}
