namespace IxtaVik
{
	[TzSetupTable(TzTable.PayTermDetail, true)]
	public enum TzPayTermDetailFrnFilter
	{
		// The client of the detail's payment term.
		[TzReference("ClientFID", TzPayTermDetailFilter.PayTerm, TzPayTermFilter.ClientFID)]
		ClientFID,
		Client = ClientFID,
		Country,
		CountryCode,
		DateDelta,
		Deadline
	}
}
