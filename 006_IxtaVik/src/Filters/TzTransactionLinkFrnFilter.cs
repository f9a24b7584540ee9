namespace IxtaVik
{
	[TzSetupTable(TzTable.TransactionLink, true)]
	public enum TzTransactionLinkFrnFilter
	{
		ClientFID,
		DebtorClientOutsideID,
		DocDate,
		DoctorClientOutsideID,
		EffectiveDate,
		EffectiveFYid,
		FiscalYearID,
		FiscalYearLeft,
		FiscalYearRight,
		FromClientID,
		LinkedClientFID,
		ToClientID
	}
}
