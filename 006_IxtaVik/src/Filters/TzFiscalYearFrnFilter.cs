namespace IxtaVik
{
	[TzSetupTable(TzTable.FiscalYear, true)]
	public enum TzFiscalYearFrnFilter
	{
		[TzField("Client", TzFieldType.Guid)]
		Client,
		[TzField("ClientFrn", TzFieldType.Guid)]
		ClientFrn,
		[TzField("ClientGUID", TzFieldType.Guid)]
		ClientGUID,
		clientGUID = ClientGUID,
		ClientID,
		tz_AccountFID
	}
}
