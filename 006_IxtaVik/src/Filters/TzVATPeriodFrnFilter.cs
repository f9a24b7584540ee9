namespace IxtaVik
{
	[TzSetupTable(TzTable.VATPeriod, true)]
	public enum TzVATPeriodFrnFilter
	{
		[TzField("Client", TzFieldType.Guid)]
		Client,
		[TzReference("ClientGUID", TzVATPeriodFilter.ClientFID, TzClientFilter.Guid)]
		ClientGUID,
		clientGUID = ClientGUID,
		DateFrom,
		[TzField("DateTo", TzFieldType.Date)]
		DateTo,
		[TzField("DateUntil", TzFieldType.Date)]
		DateUntil,
		[TzField("EndDate", TzFieldType.Date)]
		EndDate,
		endDate = EndDate,
		[TzField("zsCOClient", TzFieldType.Guid)]
		zsCOClient
	}
}
