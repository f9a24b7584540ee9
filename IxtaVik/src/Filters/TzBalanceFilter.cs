namespace IxtaVik
{
	[TzSetupTable(TzTable.Balance)]
	public enum TzBalanceFilter
	{
		[TzField("BalanceID", TzFieldType.Integer1m)]
		BalanceID,
		Aac,
		[TzField("AccountFID", TzFieldType.Integer1m)]
		AccountFID,
		accountFID = AccountFID,
		AccountID = AccountFID,
		tz_AccountFID = AccountFID,
		[TzField("AmountCredit", TzFieldType.Decimal0)]
		AmountCredit,
		amountCredit = AmountCredit,
		tz_AmountCredit = AmountCredit,
		CreditLocAmount = AmountCredit,
		CreditAmount = AmountCredit,
		[TzField("AmountCreditFC", TzFieldType.Decimal0)]
		AmountCreditFC,
		amountCreditFC = AmountCreditFC,
		tz_AmountCreditFC = AmountCreditFC,
		CreditForAmount = AmountCreditFC,
		[TzField("AmountDebit", TzFieldType.Decimal0)]
		AmountDebit,
		amountDebit = AmountDebit,
		tz_AmountDebit = AmountDebit,
		DebitLocAmount = AmountDebit,
		DebitAmount = AmountDebit,
		[TzField("AmountDebitFC", TzFieldType.Decimal0)]
		AmountDebitFC,
		amountDebitFC = AmountDebitFC,
		tz_AmountDebitFC = AmountDebitFC,
		DebitForAmount = AmountDebitFC,
		Balance,
		BalanceCF,
		BalanceFC,
		BalanceFc = BalanceFC,
		BeginBalance,
		COAAccountTemplateID,
		DiffCreditLocAmount,
		DiffDebitLocAmount,
		[TzField("FiscalYearFID", TzFieldType.Integer1m)]
		FiscalYearFID,
		fiscalYearFID = FiscalYearFID,
		FiscalYearId = FiscalYearFID,
		tz_FiscalYearFID = FiscalYearFID,
		FynAFID = FiscalYearFID,
		FiscalYear = FiscalYearFID,
		// The account statement (OnAT.GetStatement) reads a year's balances by it.
		CostCenterFID = FiscalYearFID,
		ForeignBeginBalance,
		ForeignOpenedBalance,
		IsEmpty,
		[TzField("NumCredit", TzFieldType.Integer0)]
		NumCredit,
		numCredit = NumCredit,
		tz_NumCredit = NumCredit,
		[TzField("NumDebit", TzFieldType.Integer0)]
		NumDebit,
		numDebit = NumDebit,
		tz_NumDebit = NumDebit,
		OpenedBalance,
		[TzField("ResultCFCreditAmount", TzFieldType.Decimal0)]
		ResultCFCreditAmount,
		tz_ResultCFCreditAmount = ResultCFCreditAmount,
		ResultCFCredit = ResultCFCreditAmount,
		[TzField("ResultCFDebitAmount", TzFieldType.Decimal0)]
		ResultCFDebitAmount,
		tz_ResultCFDebitAmount = ResultCFDebitAmount,
		ResultCFDebit = ResultCFDebitAmount,
		ValuatedBalance
	}
}
