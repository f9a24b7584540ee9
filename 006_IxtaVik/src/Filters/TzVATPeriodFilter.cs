namespace IxtaVik
{
	[TzSetupTable(TzTable.VATPeriod)]
	public enum TzVATPeriodFilter
	{
		[TzField("ID", TzFieldType.Integer1m)]
		ID,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		clientFID = ClientFID,
		ClientID,
		ClientId = ClientID,
		[TzField("DateFrom", TzFieldType.Date)]
		DateFrom,
		dateFrom = DateFrom,
		DateBegin = DateFrom,
		// The period's start as the VAT period's handlers (OnMDVatPeriod) and the client cache's
		// period ends (the day before the next period's DateTo) spell it.
		Accountancy = DateFrom,
		DateTo = DateFrom,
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
