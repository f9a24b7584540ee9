namespace IxtaVik
{
	[TzSetupTable(TzTable.VATPeriod, true)]
	public enum TzVATPeriodFrnFilter
	{
		[TzReference("ClientGUID", TzVATPeriodFilter.ClientFID, TzClientFilter.Guid)]
		ClientGUID,
		clientGUID = ClientGUID,
		// The period's client as SetGlobalFiscalYear spells it.
		Client = ClientGUID,
		// The period's end (the day before the next period's start; open for the last one), as the
		// client cache sets it (DateFrom), SetGlobalFiscalYear (DateTo), the client's copy with a new
		// fiscal year (DateUntil) and ApplyUserClient (EndDate) spell it.
		[TzField("EndDate", TzFieldType.Date)]
		EndDate,
		endDate = EndDate,
		DateFrom = EndDate,
		DateTo = EndDate,
		DateUntil = EndDate,
		[TzField("zsCOClient", TzFieldType.Guid)]
		zsCOClient
	}
}
