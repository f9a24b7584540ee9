namespace IxtaVik
{
	[TzSetupTable(TzTable.Budget, true)]
	public enum TzBudgetFrnFilter
	{
		BudgetFlag,
		BudgetScenario,
		budModDate,
		// The client of the budget's fiscal year.
		[TzReference("ClientFID", TzBudgetFilter.FiscalYearFID, TzFiscalYearFilter.ClientFID)]
		ClientFID,
		ClientID = ClientFID,
		// The dates the budget covers: its fiscal year's.
		[TzReference("EffectiveDateFrom", TzBudgetFilter.FiscalYearFID, TzFiscalYearFilter.DateFrom)]
		EffectiveDateFrom,
		[TzReference("EffectiveDateUntil", TzBudgetFilter.FiscalYearFID, TzFiscalYearFilter.DateUntil)]
		EffectiveDateUntil,
		FiscalYearFID,
		[TzField("IsDefault", TzFieldType.False)]
		IsDefault,
		IsReal
	}
}
