namespace IxtaVik
{
	[TzSetupTable(TzTable.Budget)]
	public enum TzBudgetFilter
	{
		budFiscalYearFID,
		BudgetFlag,
		budID,
		Comment,
		FiscalYear,
		FiscalYearFID,
		FiscalYearID,
		ID,
		IsDefault,
		Name,
		name = Name
	}
}
