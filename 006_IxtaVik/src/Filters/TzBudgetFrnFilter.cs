namespace IxtaVik
{
	[TzSetupTable(TzTable.Budget, true)]
	public enum TzBudgetFrnFilter
	{
		BudgetFlag,
		BudgetScenario,
		budModDate,
		ClientFID,
		ClientID,
		EffectiveDateFrom,
		EffectiveDateUntil,
		FiscalYearFID,
		[TzField("IsDefault", TzFieldType.False)]
		IsDefault,
		IsReal
	}
}
