namespace IxtaVik
{
	public enum TzAmountReportColumnType
	{
		Account,
		AccountGroup,
		Balance,
		Budget,
		Calculated,
		CostCenter,
		CostCenterBudget,
		Description,
		Formula,
		None,
		Solve,
		YtdBalance
	}
}
