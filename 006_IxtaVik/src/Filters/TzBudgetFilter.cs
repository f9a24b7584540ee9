namespace IxtaVik
{
	[TzSetupTable(TzTable.Budget)]
	public enum TzBudgetFilter
	{
		ID,
		[TzField("budFiscalYearFID", TzFieldType.Integer1m)]
		budFiscalYearFID,
		BudgetFlag,
		[TzField("budID", TzFieldType.Integer1m)]
		budID,
		Comment,
		FiscalYear,
		[TzField("FiscalYearFID", TzFieldType.Integer1m)]
		FiscalYearFID,
		FiscalYearID,
		IsDefault,
		[TzField("Name", TzFieldType.String)]
		Name,
		name = Name
	}
}
