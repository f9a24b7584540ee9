namespace IxtaVik
{
	[TzSetupTable(TzTable.Account, true)]
	public enum TzAccountFrnFilter
	{
		AccAreaExtCode,
		AccAreaFID,
		AccAreaName,
		AccBudgetSetID,
		AccountAreaFID,
		AccountAreaSelect,
		AccountCheck,
		AccountCode1,
		AccTypeCode,
		AccTypeDesc,
		// The account's own type (GetMonthlyAccountBalances reads it as the account's).
		[TzReference("AccTypeFID", TzAccountFilter.AccountID, TzAccountFilter.AccTypeFID)]
		AccTypeFID,
		accTypeFID = AccTypeFID,
		AccTypeName,
		accTypeName = AccTypeName,
		actStdAccAreaFID,
		AmountRequired,
		Balance,
		// The account's balance in the fiscal year @FiscalYearID (as Balance.CalculateBalanceByAccountListAndFiscalYearFID
		// sums it: its Balance row and, for assets and liabilities, its starting balance), liabilities and revenue
		// credit-positive, as the chart item's and the balance engine's account selects read it ("balance", "balanceFC").
		[TzField("balance", TzFieldType.Decimal0), TzReference("balance", "CAST(CASE WHEN <@>.[AccTypeFID] IN (2, 3) THEN -1 ELSE 1 END * (IsNull((SELECT SUM(b.[AmountDebit] - b.[AmountCredit] + IsNull(b.[ResultCFDebitAmount], 0) - IsNull(b.[ResultCFCreditAmount], 0)) FROM [Balance] b WHERE b.[AccountFID] = <?> AND b.[FiscalYearFID] = @FiscalYearID), 0)"
			+ " + CASE <@>.[AccTypeFID] WHEN 1 THEN IsNull(<@>.[StartingBalance], 0) WHEN 2 THEN -IsNull(<@>.[StartingBalance], 0) ELSE 0 END) AS decimal(19,4))", TzAccountFilter.AccountID, TzAccountFilter.AccountID)]
		YearBalance,
		[TzField("balanceFC", TzFieldType.Decimal0), TzReference("balanceFC", "CAST(CASE WHEN <@>.[AccTypeFID] IN (2, 3) THEN -1 ELSE 1 END * (IsNull((SELECT SUM(b.[AmountDebitFC] - b.[AmountCreditFC]) FROM [Balance] b WHERE b.[AccountFID] = <?> AND b.[FiscalYearFID] = @FiscalYearID), 0)"
			+ " + CASE <@>.[AccTypeFID] WHEN 1 THEN IsNull(<@>.[StartingBalanceFC], 0) WHEN 2 THEN -IsNull(<@>.[StartingBalanceFC], 0) ELSE 0 END) AS decimal(19,4))", TzAccountFilter.AccountID, TzAccountFilter.AccountID)]
		YearBalanceFC,
		BankAccountFID,
		BankAccountLabel,
		BudgetSet,
		Client,
		// The client of the chart the account's tree item is in (the client a data view of accounts is limited to).
		[TzReference("ClientFID", TzAccountFilter.COATreeViewFID, TzCOATreeViewFrnFilter.ClientID), TzJoin(TzClientFilter.ID)]
		ClientFID,
		clientFID = ClientFID,
		ClientID = ClientFID,
		ClientId = ClientFID,
		FrnClientID = ClientFID,
		tz_FKClient = ClientFID,
		ClientFrnFiscalYear,
		ClientFrnFiscalYearTransfrozenAccountHMO,
		ClientFrnFSCTransfrozenAccount,
		COAAreaExtCode,
		[TzField("COACode", TzFieldType.String)]
		COACode,
		COAExtCode,
		COAName,
		// The account's code in the chart its tree item is in.
		[TzReference("Code", TzAccountFilter.COATreeViewFID, TzCOATreeViewFilter.Code)]
		Code,
		code = Code,
		fl_accountCode = Code,
		CostCenter1Required,
		CostCenter2Required,
		CostCenterCode,
		// The account's cost centre: the chart's save takes one, no column of the account keeps it.
		[TzField("costCenterFID", TzFieldType.Integer1m)]
		CostCenterFID,
		CostTypeFlag,
		[TzField("CurrCode", TzFieldType.String)]
		CurrCode,
		Currency1FID,
		Currency2FID,
		// The code of the account's currency.
		[TzReference("CurrencyCode", TzAccountFilter.CurrencyFID, TzCurrencyFilter.Isocode)]
		CurrencyCode,
		currencyCode = CurrencyCode,
		// The account's currency, as the interest computation reads it (currencyCode).
		Currency = CurrencyCode,
		CurrencyFID,
		currencyFID = CurrencyFID,
		// The account's currency, as the payment reports' recapitulation reads it (currencyFID).
		[TzReference("currencyFID", TzAccountFilter.AccountID, TzAccountFilter.CurrencyFID)]
		CurrencyID,
		CurrencyMDiv,
		CurrencyMRate,
		CurrencyMthd,
		// The rate and unit of the account's currency (1 without one), as TzAccountFilter.currencyRate and currencyUnit give them
		// (the payment run's money account, the foreign-currency valuation).
		[TzField("currencyRate", TzFieldType.Decimal0), TzReference("currencyRate", "CAST(IsNull(<?>, 1) AS decimal(19,4))", TzAccountFilter.CurrencyFID, TzCurrencyFilter.Rate)]
		CurrencyRate,
		currencyRate = CurrencyRate,
		[TzField("currencyUnit", TzFieldType.Decimal0), TzReference("currencyUnit", "CAST(IsNull(<?>, 1) AS decimal(19,4))", TzAccountFilter.CurrencyFID, TzCurrencyFilter.Unit)]
		CurrencyUnit,
		currencyUnit = CurrencyUnit,
		[TzField("CurrSign", TzFieldType.String)]
		CurrSign,
		[TzField("Description", TzFieldType.String)]
		Description,
		DocumClientFID,
		Empty,
		ExcludedFromBD,
		FiscalYear,
		ForeignCurrency,
		GroupFID,
		IsAccountItemizationCurrency,
		IsAccountJournalCurrency,
		IsCounterResultAccount,
		IsCreditor,
		IsEmptyFromCashRegister,
		[TzField("IsHiddenByMember", TzFieldType.False)]
		IsHiddenByMember,
		[TzField("IsInvisible", TzFieldType.False)]
		IsInvisible,
		IsKCAccount,
		// The valuation's accounts whose open invoices it values one by one: no account of the client is kept so.
		[TzField("isPaymentAccount", TzFieldType.False)]
		isPaymentAccount,
		[TzField("IsKeyAccount", TzFieldType.False)]
		IsKeyAccount,
		IsRevaluation,
		JobRequired,
		// The loss and gain accounts of the account's currency (the valuation's, GetValuationAccount) and their codes.
		[TzReference("lossCurrencyAccountCode", TzAccountFrnFilter.lossCurrencyAccountFID, TzAccountFilter.Code)]
		lossCurrencyAccountCode,
		[TzReference("lossCurrencyAccountFID", TzAccountFilter.CurrencyFID, TzCurrencyFilter.tz_CurrencyLossGLAccountFID)]
		lossCurrencyAccountFID,
		Movement,
		Name,
		name = Name,
		[TzField("noAccBalance", TzFieldType.False)]
		noAccBalance,
		NoAccDetails,
		PosEntClientGlobalID,
		PosEntClientGuid,
		PreciousMetalBalance,
		PreciousMetalRemoteBalance,
		[TzReference("profitCurrencyAccountCode", TzAccountFrnFilter.profitCurrencyAccountFID, TzAccountFilter.Code)]
		profitCurrencyAccountCode,
		[TzReference("profitCurrencyAccountFID", TzAccountFilter.CurrencyFID, TzCurrencyFilter.tz_CurrencyProfitGLAccountFID)]
		profitCurrencyAccountFID,
		[TzField("RestrictionFlag", TzFieldType.False)]
		RestrictionFlag,
		// The account's starting balance (the valuation's, GetValuation).
		[TzField("startingBalance", TzFieldType.Decimal0), TzReference("startingBalance", TzAccountFilter.AccountID, TzAccountFilter.StartingBalance)]
		startingBalance,
		[TzField("startingBalanceFC", TzFieldType.Decimal0), TzReference("startingBalanceFC", TzAccountFilter.AccountID, TzAccountFilter.StartingBalanceFC)]
		startingBalanceFC,
		[TzField("Total4COA", TzFieldType.Decimal0)]
		Total4COA,
		UserFID,
		VatCode,
		VATFID
	}
}
