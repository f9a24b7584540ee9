namespace IxtaVik
{
	public enum TzFRTreeType
	{
		FinancialRatio,
		FormulaTree,
		ReportTree,
		Standard
	}
}
