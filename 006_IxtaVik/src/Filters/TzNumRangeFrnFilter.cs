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
		[TzField("IsDefault", TzFieldType.False)]
		IsDefault,
		isLocked,
		IsPosted,
		[TzField("RefNumberAN", TzFieldType.Integer0)]
		RefNumberAN,
		START_DATE
	}
}
