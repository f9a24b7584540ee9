namespace IxtaVik
{
	[TzSetupTable(TzTable.VATPeriod)]
	public enum TzVATPeriodFilter
	{
		ID,
		[TzField("Accountancy", TzFieldType.Date)]
		Accountancy,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		clientFID = ClientFID,
		ClientID,
		ClientId = ClientID,
		[TzField("DateFrom", TzFieldType.Date)]
		DateFrom,
		dateFrom = DateFrom,
		DateBegin = DateFrom,
		[TzField("DateTo", TzFieldType.Date)]
		DateTo,
		[TzField("DateVATPeriodFrom", TzFieldType.Date)]
		DateVATPeriodFrom,
		[TzField("FilterBody", TzFieldType.Guid)]
		FilterBody,
		FiscalYearFID,
		Fkey_Client,
		[TzField("LinkVATReport", TzFieldType.Guid)]
		LinkVATReport,
		[TzField("ReportID", TzFieldType.Guid)]
		ReportID,
		[TzField("StartDate", TzFieldType.Date)]
		StartDate,
		startDate = StartDate,
		TzClientFID,
		[TzField("TzDateFrom", TzFieldType.Date)]
		TzDateFrom,
		TzVATPeriodID,
		VatPerID,
		[TzField("zsCPListType", TzFieldType.Integer0)]
		zsCPListType
	}
}
