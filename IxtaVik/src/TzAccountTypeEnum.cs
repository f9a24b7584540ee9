namespace IxtaVik
{
	/// <summary>
	/// The account types by their number in the data (accTypeFID): 1 asset, 2 liability, 3 revenue,
	/// 4 expense. The balance engine (TzNetClient.COAItem) gets the balances with liabilities and
	/// revenue inverted (TzReportCalculator.GetAccountsBalance, fixAccountSign) and inverts those of
	/// BalanceDebit and NominalCredit back, so its report figures are debit less credit and add up
	/// in the tree; a tree item's isCredit shows them credit-positive. The account statement
	/// (OnAT.GetStatement) opens the balance-sheet accounts with their balance carried forward:
	/// MainGroup (asset, debit-positive) and NoLevel (liability, credit-positive, with the result
	/// carried forward). The sides of a mirror item (COAAccountMirrorItem, which swaps them) and of the
	/// foreign-currency valuation (OnAT.GetValuation, a debit side's gain when its value rises) are
	/// these types too: Debitoren the asset, Kreditoren the liability, and the mirror's second pair
	/// as the engine pairs the nominal types with them (atRechnungsabgrenzungsposten expense,
	/// atRuckstellung revenue). Mono's ToString picks one of a value's spellings by a binary search over
	/// all members sorted by value, so a member added or moved anywhere can change it: the order
	/// here gives Active, Liabilities, Income, Expenses.
	/// </summary>
	public enum TzAccountTypeEnum
	{
		Undefined = 0,
		UNDEFINED = Undefined,
		Asset = 1,
		ACTIV = Asset,
		ATAssets = Asset,
		Aktiv = Asset,
		Active = Asset,
		Assets = Asset,
		BalanceAssets = Asset,
		BalanceCredit = Asset,
		MainGroup = Asset,
		Expense = 4,
		Expenses = Expense,
		atRechnungsabgrenzungsposten = Expense,
		Aufwand = Expense,
		EXPENSES = Expense,
		Balance_Expenses = Expense,
		NominalDebit = Expense,
		Liability = 2,
		Kreditoren = Liability,
		atKreditor = Liability,
		ATLiability = Liability,
		Liabilities = Liability,
		PASIV = Liability,
		Passiv = Liability,
		Passive = Liability,
		BalanceLiabilities = Liability,
		BalanceDebit = Liability,
		NoLevel = Liability,
		Revenue = 3,
		Earning = Revenue,
		Ertrag = Revenue,
		INCOMES = Revenue,
		Revenues = Revenue,
		Balance_Revenue = Revenue,
		NominalCredit = Revenue,
		Income = Revenue,
		atRuckstellung = Revenue,
		AssetLiability = 5,
		ATInventory,
		ATResult,
		BalanceSheet,
		cost,
		Full,
		participant,
		person,
		profit,
		Sachkonto,
		Debitoren = Asset,
		atDebitor = Asset
	}
}
