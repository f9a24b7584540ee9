namespace IxtaVik
{
	[TzSetupTable(TzTable.NumRange, true)]
	public enum TzNumRangeFrnFilter
	{
		Client,
		ClientFID,
		ClientID,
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
