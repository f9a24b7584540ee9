namespace IxtaVik
{
	[TzSetupTable(TzTable.Budget)]
	public enum TzBudgetFilter
	{
		// The budget's key: the code reads and sends it as budgetID.
		[TzField("BudgetID", TzFieldType.Integer1m)]
		BudgetID,
		ID = BudgetID,
		budID = BudgetID,
		BudgetFlag,
		Comment,
		[TzField("FiscalYearFID", TzFieldType.Integer1m)]
		FiscalYearFID,
		budFiscalYearFID = FiscalYearFID,
		FiscalYearID = FiscalYearFID,
		FiscalYear = FiscalYearFID,
		IsDefault,
		[TzField("Name", TzFieldType.String)]
		Name,
		name = Name
	}
}
