namespace IxtaVik
{
	[TzSetupTable(TzTable.Account)]
	public enum TzAccountFilter
	{
		[TzField("AccountID", TzFieldType.Integer1m)]
		AccountID,
		accountID = AccountID,
		ID = AccountID,
		id = AccountID,
		PKey = AccountID,
		PkID = AccountID,
		Guid = AccountID,
		ceAccountFID = AccountID,
		tz_ID = AccountID,
		AccountFID = AccountID,
		accountFID = AccountID,
		// The starting balance's reads and writes (TzResultManager) find the account by it.
		FID = AccountID,
		// The accounts GetAccountBalanceCF selects by it to read their IDs (accountID).
		AccountTypeID = AccountID,
		Aac,
		accName,
		AccountGroupFID,
		AccountNo,
		// The account type: AccTypeFID, as the code reads it by name (row["accTypeFID"]).
		[TzField("AccTypeFID", TzFieldType.Integer1m)]
		AccTypeFID,
		accTypeFID = AccTypeFID,
		AccountTypeFID = AccTypeFID,
		accountTypeFID = AccTypeFID,
		AccTypeID = AccTypeFID,
		tz_Type = AccTypeFID,
		accountClassFID = AccTypeFID,
		// The result account check and the starting balance split read the kind as Type.
		Type = AccTypeFID,
		FiscalPeriodTypeID = AccTypeFID,
		accSubDescr,
		actID,
		All,
		// The account's balance (the account list's, which the server computes) is no column of the account: a select
		// of it (the depreciation table's) reads the account's current balance, CurrBalance.
		[TzReference("Balance", TzAccountFilter.AccountID, TzAccountFilter.CurrBalance)]
		Balance,
		BookValue,
		COATreeViewFID,
		CoaFID = COATreeViewFID,
		// An account has a code (the code by which users and the add-in find it).
		[TzField("Code", TzFieldType.String, 1, 0)]
		Code,
		CompareFID,
		CurrBalance,
		[TzField("Currency", TzFieldType.Integer0)]
		Currency,
		[TzField("CurrencyFID", TzFieldType.Integer1m)]
		CurrencyFID,
		currencyFID = CurrencyFID,
		ceCurrencyFID = CurrencyFID,
		DebitOB,
		ExternAccountNumber,
		[TzField("FiscalYearStartingBalance", TzFieldType.Decimal0)]
		FiscalYearStartingBalance,
		[TzField("InclInValuation", TzFieldType.False)]
		InclInValuation,
		// The foreign-currency valuation (OnAT.GetValuation) takes the accounts marked to be valued.
		isUserAccount = InclInValuation,
		[TzField("IsCashOrBankAccountAssigned", TzFieldType.False)]
		IsCashOrBankAccountAssigned,
		[TzField("IsCCRequired", TzFieldType.False)]
		IsCCRequired,
		[TzField("IsClosed", TzFieldType.False)]
		IsClosed,
		[TzField("IsDebt", TzFieldType.False)]
		IsDebt,
		[TzField("IsLiquidity", TzFieldType.False)]
		IsLiquidity,
		[TzField("IsMoneyAcc", TzFieldType.False)]
		IsMoneyAcc,
		isMoneyAcc = IsMoneyAcc,
		ManualDebitCredit,
		MinBal,
		Name,
		Name2,
		[TzField("NoAccDetails", TzFieldType.False)]
		NoAccDetails,
		[TzField("NoDirectPosting", TzFieldType.False)]
		NoDirectPosting,
		NoZeroPrint,
		OrigValue,
		PartnerFID,
		PID,
		[TzField("PrimaryAccountCode", TzFieldType.Integer0)]
		PrimaryAccountCode,
		RemoteBalance,
		[TzField("SchedulingAccount", TzFieldType.False)]
		SchedulingAccount,
		StartBal,
		[TzField("StartingBalance", TzFieldType.Decimal0)]
		StartingBalance,
		// The balance engine's (COAItemManager) previous year's accounts read the starting balance so.
		FiscalStartingBal = StartingBalance,
		[TzField("StartingBalanceFC", TzFieldType.Decimal0)]
		StartingBalanceFC,
		[TzField("vatFID", TzFieldType.Integer1m)]
		vatFID,
		// The rate and unit of the account's currency (1 without one), as a money account's row gives them.
		[TzReference("currencyRate", "CAST(IsNull(<?>, 1) AS decimal(19,4))", TzAccountFilter.CurrencyFID, TzCurrencyFilter.Rate)]
		currencyRate,
		[TzReference("currencyUnit", "CAST(IsNull(<?>, 1) AS decimal(19,4))", TzAccountFilter.CurrencyFID, TzCurrencyFilter.CurrencyUnit)]
		currencyUnit
	}
}
