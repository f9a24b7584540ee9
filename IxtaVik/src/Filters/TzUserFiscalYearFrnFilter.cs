namespace IxtaVik
{
	[TzSetupTable(TzTable.UserFiscalYear, true)]
	public enum TzUserFiscalYearFrnFilter
	{
		// The client of the user's fiscal year.
		[TzReference("ClientFID", TzUserFiscalYearFilter.FiscalYearID, TzFiscalYearFilter.ClientFID)]
		ClientFID,
		clientID = ClientFID,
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
