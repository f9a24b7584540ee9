namespace IxtaVik
{
	[TzSetupTable(TzTable.COATreeView, true)]
	public enum TzCOATreeViewFrnFilter
	{
		AccArea,
		AccountAreaId,
		AccountCodeParentAccount1,
		AccountCodeParentAccount2,
		[TzField("accountIsInactive", TzFieldType.False)]
		accountIsInactive,
		Accountparentaccount1,
		Accountparentaccount2,
		AccountParentBalanceAccount,
		// The type of the item's account (TzAccountTypeEnum), as the liquidity levels sign its balance.
		[TzField("accountType", TzFieldType.Integer0), TzReference("accountType", TzCOATreeViewFilter.AccountFID, TzAccountFilter.AccTypeFID)]
		accountType,
		[TzField("AccTypeFID", TzFieldType.Integer1m)]
		AccTypeFID,
		accTypeFID = AccTypeFID,
		[TzField("balance", TzFieldType.Decimal0)]
		balance,
		BalanceAccountClass,
		[TzField("balanceCF", TzFieldType.Decimal0)]
		balanceCF,
		[TzField("BalanceOrNominal", TzFieldType.False)]
		BalanceOrNominal,
		balanceOrNominal = BalanceOrNominal,
		[TzField("BookMark", TzFieldType.False)]
		BookMark,
		[TzField("budget", TzFieldType.Decimal0)]
		budget,
		// The liquidity group, private partner, capital partner and depreciation group of the item's assignment, as tcfFRNInterestGroupFID.
		[TzField("cfFRNLiquidityGroupFID", TzFieldType.Integer1m), TzReference("cfFRNLiquidityGroupFID", "IsNull((SELECT TOP 1 a.[LiquidityGroupFID] FROM [Assignment] a WHERE a.[COATreeViewFID] = <?>), -1)", TzCOATreeViewFilter.COATreeViewID, TzCOATreeViewFilter.COATreeViewID)]
		cfFRNLiquidityGroupFID,
		Liquidity_FID = cfFRNLiquidityGroupFID,
		[TzField("cfFRNPrivateParnertFID", TzFieldType.Integer1m), TzReference("cfFRNPrivateParnertFID", "IsNull((SELECT TOP 1 a.[PrivatePartnerFID] FROM [Assignment] a WHERE a.[COATreeViewFID] = <?>), -1)", TzCOATreeViewFilter.COATreeViewID, TzCOATreeViewFilter.COATreeViewID)]
		cfFRNPrivateParnertFID,
		PrivatePartnerFID = cfFRNPrivateParnertFID,
		// The client of the item's chart.
		[TzReference("ClientFID", TzCOATreeViewFilter.CoaFID, TzCOAFilter.ClientFID)]
		ClientID,
		ClientId = ClientID,
		clientID = ClientID,
		CID = ClientID,
		ClientFID = ClientID,
		clientFID = ClientID,
		FrnClientID = ClientID,
		// The chart's client, as the liquidity and depreciation reports name it.
		Company_FID = ClientID,
		COATreeViewIDParentAccountsNumber,
		COATreeViewKey,
		COATreeViewParentCode,
		COAView,
		Code,
		COTAClientFID,
		// The currency of the item's account.
		[TzReference("currencyFID", TzCOATreeViewFilter.AccountFID, TzAccountFilter.CurrencyFID)]
		CurrencyFID,
		DefaultAccValue,
		[TzField("dn_OpenCount", TzFieldType.Integer0)]
		dn_OpenCount,
		Empty,
		FrnClientNumber,
		FrnOldCode,
		[TzField("FrnParentGroupFID", TzFieldType.Integer1m)]
		FrnParentGroupFID,
		[TzField("FrnPreviousFID", TzFieldType.Integer1m)]
		FrnPreviousFID,
		[TzField("GroupOnMainScreenAccountsDescription", TzFieldType.False)]
		GroupOnMainScreenAccountsDescription,
		[TzField("hasMirror", TzFieldType.False, TzCriteriaFilter.coaTreeView_hasMirror)]
		hasMirror,
		ID_COATreeViewClientID,
		[TzField("ID_COATreeViewTVRepColType", TzFieldType.Integer0)]
		ID_COATreeViewTVRepColType,
		Index,
		[TzField("Init", TzFieldType.Integer0)]
		Init,
		// The item's account is a balance account (asset or liability): the liquidity levels' and the depreciation table's asset accounts, not its depreciation (nominal) accounts.
		[TzField("Is_Mirror", TzFieldType.False), TzReference("Is_Mirror", "CAST(CASE WHEN <?> IN (1, 2) THEN 1 ELSE 0 END AS bit)", TzCOATreeViewFilter.AccountFID, TzAccountFilter.AccTypeFID)]
		Is_Mirror,
		[TzField("isBalanceOrNominal", TzFieldType.False)]
		isBalanceOrNominal,
		// The item's account is inactive (no account is marked so): the chart reports select it as Account.
		[TzField("isInactiv", TzFieldType.False)]
		IsInactiv,
		Account = IsInactiv,
		IsInvisibleWhele,
		[TzField("LiquidityGroup", TzFieldType.Integer0)]
		LiquidityGroup,
		mainElemName,
		Master,
		otherCashPointID,
		otherCashPointIsInactive,
		otherCashPointName,
		PosEntAccountTax,
		PosEntCategoryTax,
		PosEntClassification,
		PosEntGeneralTax,
		PosEntSegmBalSheet,
		PosEntSegmIncStatem,
		PosEntTaxEditable,
		PosEntType,
		regrouping1IsInactive,
		regrouping2IsInactive,
		regrouping3IsInactive,
		subLedgerActIsInactive,
		[TzField("tcfFRNCapitalPartnerFID", TzFieldType.Integer1m), TzReference("tcfFRNCapitalPartnerFID", "IsNull((SELECT TOP 1 a.[CapitalPartnerFID] FROM [Assignment] a WHERE a.[COATreeViewFID] = <?>), -1)", TzCOATreeViewFilter.COATreeViewID, TzCOATreeViewFilter.COATreeViewID)]
		tcfFRNCapitalPartnerFID,
		PartnerFID = tcfFRNCapitalPartnerFID,
		[TzField("tcfFRNDepreciationGroupFID", TzFieldType.Integer1m), TzReference("tcfFRNDepreciationGroupFID", "IsNull((SELECT TOP 1 a.[DepreciationFID] FROM [Assignment] a WHERE a.[COATreeViewFID] = <?>), -1)", TzCOATreeViewFilter.COATreeViewID, TzCOATreeViewFilter.COATreeViewID)]
		tcfFRNDepreciationGroupFID,
		Depreciation_FID = tcfFRNDepreciationGroupFID,
		// The interest group of the item's assignment (SaveCOATreeItem's Assignment row), -1 for none.
		[TzField("tcfFRNInterestGroupFID", TzFieldType.Integer1m), TzReference("tcfFRNInterestGroupFID", "IsNull((SELECT TOP 1 a.[InterestFID] FROM [Assignment] a WHERE a.[COATreeViewFID] = <?>), -1)", TzCOATreeViewFilter.COATreeViewID, TzCOATreeViewFilter.COATreeViewID)]
		tcfFRNInterestGroupFID,
		totalAccCount,
		totalOtherAccCount,
		// The item's key, by which the interest computation selects the client's items.
		[TzReference("treeViewID", TzCOATreeViewFilter.COATreeViewID, TzCOATreeViewFilter.COATreeViewID)]
		treeViewID,
		Type,
		[TzField("UserID", TzFieldType.False)]
		UserID,
		WithAccount
	}
}
