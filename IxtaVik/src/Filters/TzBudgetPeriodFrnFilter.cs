namespace IxtaVik
{
	[TzSetupTable(TzTable.BudgetPeriod, true)]
	public enum TzBudgetPeriodFrnFilter
	{
		// The account's code, the cost center's name and the client of a budget's period.
		[TzReference("AccountCode", TzBudgetPeriodFilter.AccountFID, TzAccountFilter.Code)]
		AccountCode,
		Budget,
		BudgetIsActive,
		budModDate,
		[TzReference("ClientFID", TzBudgetPeriodFilter.BudgetFID, TzBudgetFrnFilter.ClientFID)]
		ClientFID,
		clientFID = ClientFID,
		[TzReference("CostCenterName", TzBudgetPeriodFilter.CostCenterFID, TzCostCenterFilter.Name)]
		CostCenterName,
		// The fiscal year of the period's budget.
		[TzReference("FiscalYearFID", TzBudgetPeriodFilter.BudgetFID, TzBudgetFilter.FiscalYearFID)]
		FiscalYear,
		budFiscalYearFID = FiscalYear,
		// Whether the period's account is on the credit side: its chart item's isCredit (the cost-centre reports negate such budgets).
		[TzReference("isCredit", "(SELECT TOP 1 c.[isCredit] FROM [COATreeView] c WHERE c.[COATreeViewID] = <?>)", TzBudgetPeriodFilter.AccountFID, TzAccountFilter.COATreeViewFID)]
		IsCredit,
		// The user sees the period's cost center (every one here).
		[TzField("isVisibleCCCUser", TzFieldType.True)]
		isVisibleCCCUser
	}
}
