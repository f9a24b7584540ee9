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
		EffectiveDateFrom,
		EffectiveDateUntil,
		FiscalYearFID,
		[TzField("IsDefault", TzFieldType.False)]
		IsDefault,
		IsReal
	}
}
