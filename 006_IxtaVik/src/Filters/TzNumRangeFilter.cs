namespace IxtaVik
{
	[TzSetupTable(TzTable.NumRange)]
	public enum TzNumRangeFilter
	{
		[TzField("NumRangeID", TzFieldType.Integer1m)]
		NumRangeID,
		ID = NumRangeID,
		All,
		BAFiscalYrID,
		[TzField("CurrNum", TzFieldType.Integer0)]
		CurrNum,
		description,
		DocumClientFID,
		FID,
		[TzField("FiscalYear", TzFieldType.Integer0)]
		FiscalYear,
		[TzField("FiscalYearFID", TzFieldType.Integer1m)]
		FiscalYearFID,
		fiscalYear_FID = FiscalYearFID,
		fiscalYearFID = FiscalYearFID,
		FiscalYearID,
		Fkey_FiscalYear,
		From,
		[TzField("FromNum", TzFieldType.Integer0)]
		FromNum,
		NextFreeNum,
		NextNumber,
		Nr,
		NrFiscalPeriodID,
		Number,
		NumberRangeID,
		[TzField("NumRange", TzFieldType.Integer0)]
		NumRange,
		NumRangeFID,
		[TzField("OTRNumbering", TzFieldType.Integer0)]
		OTRNumbering,
		prefix,
		[TzField("rangeBegin", TzFieldType.Integer0)]
		rangeBegin,
		RangeCode,
		[TzField("rangeEnd", TzFieldType.Integer0)]
		rangeEnd,
		[TzField("RefNumberON", TzFieldType.Integer0)]
		RefNumberON,
		[TzField("StartNum", TzFieldType.Integer0)]
		StartNum,
		[TzField("StopNum", TzFieldType.Integer0)]
		StopNum
	}
}
