namespace IxtaVik
{
	[TzSetupTable(TzTable.Person, true)]
	public enum TzPersonFrnFilter
	{
		AdrNr,
		ClientFID,
		IntNr
	}
}
