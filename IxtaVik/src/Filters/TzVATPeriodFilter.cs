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
		// The period's start as the VAT period's handlers (OnMDVatPeriod), the client cache's
		// period ends (the day before the next period's DateTo) and the chosen client's period
		// (ApplyUserClient, its StartDate) spell it.
		Accountancy = DateFrom,
		DateTo = DateFrom,
		StartDate = DateFrom,
		startDate = DateFrom,
		[TzField("DateVATPeriodFrom", TzFieldType.Date)]
		DateVATPeriodFrom,
		FiscalYearFID,
		Fkey_Client,
		[TzField("LinkVATReport", TzFieldType.Guid)]
		LinkVATReport,
		// The VAT form linked to the period (VatPeriodLinkVATReport), as the saved VAT return reads it.
		FilterBody = LinkVATReport,
		[TzField("ReportID", TzFieldType.Guid)]
		ReportID,
		TzClientFID,
		[TzField("TzDateFrom", TzFieldType.Date)]
		TzDateFrom,
		TzVATPeriodID,
		VatPerID,
		[TzField("zsCPListType", TzFieldType.Integer0)]
		zsCPListType
	}
}
