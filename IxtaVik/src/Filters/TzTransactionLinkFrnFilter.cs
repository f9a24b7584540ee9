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
		// The fiscal years of the link's two transactions.
		[TzReference("FiscalYearLeft", TzTransactionLinkFilter.GuidTrLeft, TzTransactionFilter.FiscalYearFID)]
		FiscalYearLeft,
		[TzReference("FiscalYearRight", TzTransactionLinkFilter.GuidTrRight, TzTransactionFilter.FiscalYearFID)]
		FiscalYearRight,
		FromClientID,
		LinkedClientFID,
		ToClientID
	}
}
