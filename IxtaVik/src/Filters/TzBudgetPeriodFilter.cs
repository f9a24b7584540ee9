namespace IxtaVik
{
	[TzSetupTable(TzTable.BudgetPeriod)]
	public enum TzBudgetPeriodFilter
	{
		[TzField("BudgetPeriodID", TzFieldType.Integer1m)]
		ID,
		// The import's name of the period's key.
		bprID = ID,
		[TzField("AccountFID", TzFieldType.Integer1m)]
		AccountFID,
		accountFID = AccountFID,
		AccountID = AccountFID,
		bprAccountFID = AccountFID,
		[TzField("Amount", TzFieldType.Decimal0)]
		Amount,
		amount = Amount,
		bprAmount = Amount,
		AmountNo,
		[TzField("BudgetFID", TzFieldType.Integer1m)]
		BudgetFID,
		BudgetID = BudgetFID,
		bprBudgetFID = BudgetFID,
		BudgetScenarioFID,
		COAAccountTemplateID,
		[TzField("CostCenterFID", TzFieldType.Integer1m)]
		CostCenterFID,
		// The import's name of the period's cost center.
		bprCCTemplateFID = CostCenterFID,
		[TzField("PeriodDate", TzFieldType.Date)]
		PeriodDate,
		periodDate = PeriodDate,
		bprPeriodDate = PeriodDate,
		// The period's date under the names the cost centres' budget and the chart's budget columns read.
		DateFrom = PeriodDate,
		DocDate = PeriodDate,
		SetFID
	}
}
