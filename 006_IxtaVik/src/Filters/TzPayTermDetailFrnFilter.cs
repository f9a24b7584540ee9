namespace IxtaVik
{
	[TzSetupTable(TzTable.PayTermDetail, true)]
	public enum TzPayTermDetailFrnFilter
	{
		Client,
		ClientFID,
		Country,
		CountryCode,
		DateDelta,
		Deadline
	}
}
