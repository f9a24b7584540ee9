namespace IxtaVik
{
	[TzSetupTable(TzTable.FiscalYear, true)]
	public enum TzFiscalYearFrnFilter
	{
		[TzField("ClientFrn", TzFieldType.Guid)]
		ClientFrn,
		[TzReference("ClientGUID", TzFiscalYearFilter.ClientFID, TzClientFilter.Guid)]
		ClientGUID,
		clientGUID = ClientGUID,
		// The year's client as SetGlobalFiscalYear and the client's years (TzNetClient.DeleteFiscalYear.cs) spell it.
		Client = ClientGUID,
		ClientID,
		tz_AccountFID
	}
}
