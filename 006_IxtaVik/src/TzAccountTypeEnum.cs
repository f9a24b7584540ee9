namespace IxtaVik
{
	/// <summary>
	/// The account types by their number in the data (accTypeFID): 1 asset, 2 liability, 3 revenue,
	/// 4 expense. The balance engine (TzNetClient.COAItem) gets the balances with liabilities and
	/// revenue inverted (TzReportCalculator.GetAccountsBalance, fixAccountSign) and inverts those of
	/// BalanceDebit and NominalCredit back, so its report figures are debit less credit and add up
	/// in the tree; a tree item's isCredit shows them credit-positive. Mono's ToString picks one of
	/// a value's spellings by their order here (Active, Liabilities, Income, Expenses).
	/// </summary>
	public enum TzAccountTypeEnum
	{
		Undefined = 0,
		UNDEFINED = Undefined,
		Asset = 1,
		ACTIV = Asset,
		ATAssets = Asset,
		Aktiv = Asset,
		Assets = Asset,
		BalanceAssets = Asset,
		Active = Asset,
		BalanceCredit = Asset,
		Expense = 4,
		Expenses = Expense,
		Aufwand = Expense,
		EXPENSES = Expense,
		Balance_Expenses = Expense,
		NominalDebit = Expense,
		Liability = 2,
		ATLiability = Liability,
		PASIV = Liability,
		Passiv = Liability,
		Passive = Liability,
		BalanceLiabilities = Liability,
		Liabilities = Liability,
		BalanceDebit = Liability,
		Revenue = 3,
		Income = Revenue,
		Earning = Revenue,
		Ertrag = Revenue,
		INCOMES = Revenue,
		Revenues = Revenue,
		Balance_Revenue = Revenue,
		NominalCredit = Revenue,
		AssetLiability = 5,
		ATInventory,
		atRechnungsabgrenzungsposten,
		ATResult,
		atRuckstellung,
		BalanceSheet,
		cost,
		Debitoren,
		atDebitor = Debitoren,
		Full,
		Kreditoren,
		atKreditor = Kreditoren,
		MainGroup,
		NoLevel,
		participant,
		person,
		profit,
		Sachkonto
	}
}
