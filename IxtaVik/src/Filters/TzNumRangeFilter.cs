namespace IxtaVik
{
	[TzSetupTable(TzTable.NumRange)]
	public enum TzNumRangeFilter
	{
		[TzField("NumRangeID", TzFieldType.Integer1m)]
		NumRangeID,
		ID = NumRangeID,
		FID = NumRangeID,
		NumberRangeID = NumRangeID,
		NumRangeFID = NumRangeID,
		NumRange = NumRangeID,
		All,
		BAFiscalYrID,
		[TzField("CurrNum", TzFieldType.Integer0)]
		CurrNum,
		NextFreeNum = CurrNum,
		description,
		DocumClientFID,
		[TzField("FiscalYearFID", TzFieldType.Integer1m)]
		FiscalYearFID,
		fiscalYear_FID = FiscalYearFID,
		fiscalYearFID = FiscalYearFID,
		FiscalYearID = FiscalYearFID,
		FiscalYear = FiscalYearFID,
		Fkey_FiscalYear,
		From,
		NextNumber,
		Nr,
		NrFiscalPeriodID,
		Number,
		[TzField("OTRNumbering", TzFieldType.Integer0)]
		OTRNumbering,
		prefix,
		RangeCode,
		[TzField("RefNumberON", TzFieldType.Integer0)]
		RefNumberON,
		[TzField("StartNum", TzFieldType.Integer0)]
		StartNum,
		FromNum = StartNum,
		rangeBegin = StartNum,
		[TzField("StopNum", TzFieldType.Integer0)]
		StopNum,
		rangeEnd = StopNum
	}
}
