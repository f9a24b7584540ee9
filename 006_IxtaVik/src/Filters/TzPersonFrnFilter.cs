namespace IxtaVik
{
	[TzSetupTable(TzTable.Person, true)]
	public enum TzPersonFrnFilter
	{
		AdrNr,
		// The client of the person's party.
		[TzReference("ClientFID", TzPersonFilter.PartyFID, TzPartyFilter.ClientFID)]
		ClientFID,
		IntNr
	}
}
