namespace IxtaVik
{
	[TzSetupTable(TzTable.Person, true)]
	public enum TzPersonFrnFilter
	{
		// The client of the person's party.
		[TzReference("ClientFID", TzPersonFilter.PartyFID, TzPartyFilter.ClientFID)]
		ClientFID,
	}
}
