namespace IxtaVik
{
	[TzSetupTable(TzTable.BudgetPeriod)]
	public enum TzBudgetPeriodFilter
	{
		[TzField("BudgetPeriodID", TzFieldType.Integer1m)]
		ID,
		AccountFID,
		accountFID = AccountFID,
		AccountID,
		Amount,
		amount = Amount,
		AmountNo,
		[TzField("bprAccountFID", TzFieldType.Integer1m)]
		bprAccountFID,
		[TzField("bprAmount", TzFieldType.Decimal0)]
		bprAmount,
		[TzField("bprBudgetFID", TzFieldType.Integer1m)]
		bprBudgetFID,
		[TzField("bprCCTemplateFID", TzFieldType.Integer1m)]
		bprCCTemplateFID,
		bprID,
		[TzField("bprPeriodDate", TzFieldType.Date)]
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
