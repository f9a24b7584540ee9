namespace IxtaVik
{
	[TzSetupTable(TzTable.BudgetPeriod)]
	public enum TzBudgetPeriodFilter
	{
		AccountFID,
		accountFID = AccountFID,
		AccountID,
		Amount,
		amount = Amount,
		AmountNo,
		bprAccountFID,
		bprAmount,
		bprBudgetFID,
		bprCCTemplateFID,
		bprID,
		bprPeriodDate,
		BudgetFID,
		BudgetID,
		BudgetScenarioFID,
		COAAccountTemplateID,
		CostCenterFID,
		DateFrom,
		DocDate,
		PeriodDate,
		periodDate = PeriodDate,
		SetFID
	}
}
