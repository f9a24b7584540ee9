namespace IxtaVik
{
	[TzSetupTable(TzTable.FiscalYear, true)]
	public enum TzFiscalYearFrnFilter
	{
		Client,
		ClientFrn,
		ClientGUID,
		clientGUID = ClientGUID,
		ClientID,
		tz_AccountFID
	}
}
