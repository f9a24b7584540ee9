namespace IxtaVik
{
	[TzSetupTable(TzTable.NumRange, true)]
	public enum TzNumRangeFrnFilter
	{
		// The client of the range's fiscal year.
		[TzReference("ClientFID", TzNumRangeFilter.FiscalYearFID, TzFiscalYearFilter.ClientFID)]
		ClientFID,
		Client = ClientFID,
		ClientID = ClientFID,
		Country,
		CountryCode,
		Empty,
		fiscalYear_FID,
		fiscalYearDescr,
		FiscalYearName,
		// The range is its fiscal year's default (DefaultDocumentNumberFID: the bookings without a range of their own take it).
		[TzReference("IsDefault", "CAST(CASE WHEN <?> = [NumRangeID] THEN 1 ELSE 0 END AS bit)", TzNumRangeFilter.FiscalYearFID, TzFiscalYearFilter.DefaultDocumentNumberFID)]
		IsDefault,
		isLocked,
		IsPosted,
		[TzField("RefNumberAN", TzFieldType.Integer0)]
		RefNumberAN,
		START_DATE
	}
}
