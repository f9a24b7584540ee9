namespace IxtaVik
{
	[TzSetupTable(TzTable.UserFiscalYear, true)]
	public enum TzUserFiscalYearFrnFilter
	{
		ClientFID,
		clientID,
		FiscalYearDateTo,
		FromDate2Per,
		FromDateCad,
		FromDateCyc,
		FromDatePer,
		FromDateSal,
		NumRangeDef,
		NumRangeDefPer,
		NumRangeInRec,
		NumRangeInRecPer,
		NumRangeJournal,
		NumRangeJournalPer,
		NumRangeOutRec,
		NumRangeOutRecPer,
		NumRangeSalary,
		UntilDate2Per,
		UntilDateCad,
		UntilDatePer,
		UntilDateSal,
		userLogin
	}
}
