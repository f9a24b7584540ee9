namespace IxtaVik
{
	[TzSetupTable(TzTable.Budget)]
	public enum TzBudgetFilter
	{
		ID,
		budFiscalYearFID,
		BudgetFlag,
		budID,
		Comment,
		FiscalYear,
		FiscalYearFID,
		FiscalYearID,
		IsDefault,
		Name,
		name = Name
	}
}
