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
		[TzField("accountType", TzFieldType.Integer0)]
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
		cfFRNLiquidityGroupFID,
		cfFRNPrivateParnertFID,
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
		Depreciation_FID,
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
		Is_Mirror,
		[TzField("isBalanceOrNominal", TzFieldType.False)]
		isBalanceOrNominal,
		// The item's account is inactive (no account is marked so): the chart reports select it as Account.
		[TzField("isInactiv", TzFieldType.False)]
		IsInactiv,
		Account = IsInactiv,
		IsInvisibleWhele,
		Liquidity_FID,
		[TzField("LiquidityGroup", TzFieldType.Integer0)]
		LiquidityGroup,
		mainElemName,
		Master,
		otherCashPointID,
		otherCashPointIsInactive,
		otherCashPointName,
		PartnerFID,
		PosEntAccountTax,
		PosEntCategoryTax,
		PosEntClassification,
		PosEntGeneralTax,
		PosEntSegmBalSheet,
		PosEntSegmIncStatem,
		PosEntTaxEditable,
		PosEntType,
		PrivatePartnerFID,
		regrouping1IsInactive,
		regrouping2IsInactive,
		regrouping3IsInactive,
		subLedgerActIsInactive,
		tcfFRNCapitalPartnerFID,
		tcfFRNDepreciationGroupFID,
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
