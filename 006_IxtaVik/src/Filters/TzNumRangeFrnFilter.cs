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
		IsDefault,
		isLocked,
		IsPosted,
		RefNumberAN,
		START_DATE
	}
}
