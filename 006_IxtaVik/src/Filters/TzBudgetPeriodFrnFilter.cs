namespace IxtaVik
{
	[TzSetupTable(TzTable.BudgetPeriod, true)]
	public enum TzBudgetPeriodFrnFilter
	{
		AccountCode,
		budFiscalYearFID,
		Budget,
		BudgetIsActive,
		budModDate,
		ClientFID,
		clientFID = ClientFID,
		CostCenterName,
		FiscalYear,
		IsCredit,
		isVisibleCCCUser
	}
}
