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
		AccountID,
		[TzField("AmountCredit", TzFieldType.Decimal0)]
		AmountCredit,
		amountCredit = AmountCredit,
		[TzField("AmountCreditFC", TzFieldType.Decimal0)]
		AmountCreditFC,
		amountCreditFC = AmountCreditFC,
		[TzField("AmountDebit", TzFieldType.Decimal0)]
		AmountDebit,
		amountDebit = AmountDebit,
		[TzField("AmountDebitFC", TzFieldType.Decimal0)]
		AmountDebitFC,
		amountDebitFC = AmountDebitFC,
		Balance,
		BalanceCF,
		BalanceFC,
		BalanceFc = BalanceFC,
		BeginBalance,
		COAAccountTemplateID,
		CostCenterFID,
		CreditAmount,
		CreditForAmount,
		CreditLocAmount,
		DebitAmount,
		DebitForAmount,
		DebitLocAmount,
		DiffCreditLocAmount,
		DiffDebitLocAmount,
		FiscalYear,
		[TzField("FiscalYearFID", TzFieldType.Integer1m)]
		FiscalYearFID,
		fiscalYearFID = FiscalYearFID,
		FiscalYearId,
		ForeignBeginBalance,
		ForeignOpenedBalance,
		FynAFID,
		IsEmpty,
		[TzField("NumCredit", TzFieldType.Integer0)]
		NumCredit,
		numCredit = NumCredit,
		[TzField("NumDebit", TzFieldType.Integer0)]
		NumDebit,
		numDebit = NumDebit,
		OpenedBalance,
		ResultCFCredit,
		[TzField("ResultCFCreditAmount", TzFieldType.Decimal0)]
		ResultCFCreditAmount,
		ResultCFDebit,
		[TzField("ResultCFDebitAmount", TzFieldType.Decimal0)]
		ResultCFDebitAmount,
		StartingBalance,
		StartingBalanceFC,
		tz_AccountFID,
		tz_AmountCredit,
		tz_AmountCreditFC,
		tz_AmountDebit,
		tz_AmountDebitFC,
		tz_FiscalYearFID,
		tz_NumCredit,
		tz_NumDebit,
		tz_ResultCFCreditAmount,
		tz_ResultCFDebitAmount,
		ValuatedBalance
	}
}
