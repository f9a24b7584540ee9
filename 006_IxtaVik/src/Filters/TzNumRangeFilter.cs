namespace IxtaVik
{
	[TzSetupTable(TzTable.NumRange)]
	public enum TzNumRangeFilter
	{
		NumRangeID,
		ID = NumRangeID,
		All,
		BAFiscalYrID,
		CurrNum,
		description,
		DocumClientFID,
		FID,
		FiscalYear,
		fiscalYear_FID,
		FiscalYearFID,
		fiscalYearFID = FiscalYearFID,
		FiscalYearID,
		Fkey_FiscalYear,
		From,
		FromNum,
		NextFreeNum,
		NextNumber,
		Nr,
		NrFiscalPeriodID,
		Number,
		NumberRangeID,
		NumRange,
		NumRangeFID,
		OTRNumbering,
		prefix,
		rangeBegin,
		RangeCode,
		rangeEnd,
		RefNumberON,
		StartNum,
		StopNum
	}
}
