namespace IxtaVik
{
	[TzSetupTable(TzTable.VATPeriod, true)]
	public enum TzVATPeriodFrnFilter
	{
		Client,
		ClientGUID,
		clientGUID = ClientGUID,
		DateFrom,
		DateTo,
		DateUntil,
		EndDate,
		endDate = EndDate,
		zsCOClient
	}
}
