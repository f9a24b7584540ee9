namespace IxtaVik
{
	public enum TzAccountType
	{
		Account,
		AccPayable,
		Asset,
		Assets,
		Cost,
		Credit,
		Expense,
		Income,
		Liabilities,
		Liability,
		Loss,
		Passive,
		Profit,
		Revenue,
		tz_Asset,
		tz_Liability
	}
}
