namespace IxtaVik
{
	[TzSetupTable(TzTable.VATPeriod)]
	public enum TzVATPeriodFilter
	{
		ID,
		Accountancy,
		ClientFID,
		clientFID = ClientFID,
		ClientID,
		ClientId = ClientID,
		DateBegin,
		DateFrom,
		dateFrom = DateFrom,
		DateTo,
		DateVATPeriodFrom,
		FilterBody,
		FiscalYearFID,
		Fkey_Client,
		LinkVATReport,
		ReportID,
		StartDate,
		startDate = StartDate,
		TzClientFID,
		TzDateFrom,
		TzVATPeriodID,
		VatPerID,
		zsCPListType
	}
}
