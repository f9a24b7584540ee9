namespace IxtaVik
{
	[TzSetupTable(TzTable.FiscalYear, true)]
	public enum TzFiscalYearFrnFilter
	{
		[TzReference("Client", TzFiscalYearFilter.ClientFID, TzClientFilter.Guid)]
		Client,
		[TzField("ClientFrn", TzFieldType.Guid)]
		ClientFrn,
		[TzReference("ClientGUID", TzFiscalYearFilter.ClientFID, TzClientFilter.Guid)]
		ClientGUID,
		clientGUID = ClientGUID,
		ClientID,
		tz_AccountFID
	}
}
