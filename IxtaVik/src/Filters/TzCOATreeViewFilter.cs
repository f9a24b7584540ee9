namespace IxtaVik
{
	[TzSetupTable(TzTable.COATreeView)]
	public enum TzCOATreeViewFilter
	{
		[TzField("COATreeViewID", TzFieldType.Integer1m)]
		COATreeViewID,
		coaTreeViewID = COATreeViewID,
		ID = COATreeViewID,
		id = COATreeViewID,
		PKey = COATreeViewID,
		PkID = COATreeViewID,
		// NewCOATreeItem's item (its forerunner in the input, -1 in the new item it answers).
		coaTreeViewFID = COATreeViewID,
		// The item as a counter's detail names it (COACounterItem).
		tcfID = COATreeViewID,
		[TzField("AccAreaFID", TzFieldType.Integer1m)]
		AccAreaFID,
		accAreaFID = AccAreaFID,
		ViewFID = AccAreaFID,
		AccountArea = AccAreaFID,
		accountAreaFID = AccAreaFID,
		SubTreeNumEnd = AccAreaFID,
		Aac = AccAreaFID,
		// The migration's chart items (COABuilder) read their area, account and chart as the _Old members.
		accAreaFID_Old = AccAreaFID,
		AccLayoutTypePath,
		[TzField("AccountFID", TzFieldType.Integer1m)]
		AccountFID,
		Account_FID = AccountFID,
		accountFID = AccountFID,
		AccFID = AccountFID,
		accountID = AccountFID,
		// GetCOATreeItem reads the item's account as ItemID, its chart as SubTreeNumBeginn and its area as SubTreeNumEnd.
		ItemID = AccountFID,
		accountFID_Old = AccountFID,
		AccTypeFID,
		All,
		ChangedTimestamp,
		ChangedUserFID,
		[TzField("CoaFID", TzFieldType.Integer1m), TzCoincedenceField]
		CoaFID,
		COA_FID = CoaFID,
		COAFID = CoaFID,
		cOAFID = CoaFID,
		coaFID = CoaFID,
		ChartOfAccountsFID = CoaFID,
		TreeViewID = CoaFID,
		ChartFID = CoaFID,
		// The chart reports select a chart's items by COA, the report's chart.
		COA = CoaFID,
		SubTreeNumBeginn = CoaFID,
		coaFID_Old = CoaFID,
		// CoaTreeBuilder.Sort builds a tree of each chart (its CoaType:CoaGroup, as the import groups by ViewFID:ChartFID).
		CoaGroup = CoaFID,
		[TzField("COAAccountTemplateID", TzFieldType.Integer1m)]
		COAAccountTemplateID,
		COAID,
		[TzField("COATreeViewIDPos", TzFieldType.Integer0)]
		COATreeViewIDPos,
		[TzField("COATreeViewIDTreeView", TzFieldType.Integer0)]
		COATreeViewIDTreeView,
		[TzField("COATreeViewParentFID_l", TzFieldType.Integer0)]
		COATreeViewParentFID_l,
		[TzField("COAType", TzFieldType.Integer0)]
		COAType,
		CoaType = COAType,
		[TzField("Code", TzFieldType.String), TzCoincedenceField]
		Code,
		code = Code,
		FrnCode = Code,
		[TzField("CompareFID", TzFieldType.Integer1m)]
		CompareFID,
		compareFID = CompareFID,
		COTACOTACategory,
		COTAID,
		[TzField("DataNodeReference", TzFieldType.String)]
		DataNodeReference,
		DescCount,
		Description,
		[TzField("enumDesc1", TzFieldType.String)]
		enumDesc1,
		[TzField("enumDesc2", TzFieldType.String)]
		enumDesc2,
		[TzField("enumKeyId", TzFieldType.String)]
		enumKeyId,
		[TzField("ExternAccountNumber", TzFieldType.Integer0)]
		ExternAccountNumber,
		fkCOATreeViewID,
		// The group an item is in (0: none), as the import keeps it and CoaTreeBuilder.Sort reads it (CheckTreeBuilding
		// writes the sorted tree back into GroupFID and ParentGroupFID); the migration's chart items (COABuilder) read it as GroupID.
		[TzField("GroupFID", TzFieldType.Integer0)]
		GroupFID,
		CoaParent = GroupFID,
		GroupID = GroupFID,
		groupID = GroupFID,
		Grouping,
		[TzField("GroupOnMainScreen", TzFieldType.Integer0)]
		GroupOnMainScreen,
		ID_COATreeViewCOAID,
		ID_COATreeViewID,
		ID_COATreeViewModelKind,
		[TzField("isCredit", TzFieldType.False)]
		isCredit,
		credit = isCredit,
		[TzField("KeyCode", TzFieldType.String)]
		KeyCode,
		[TzField("KeyState", TzFieldType.Integer0)]
		KeyState,
		[TzField("Name", TzFieldType.String)]
		Name,
		name = Name,
		FrnName = Name,
		[TzField("Name2", TzFieldType.String)]
		Name2,
		name2 = Name2,
		[TzField("NameEnglish", TzFieldType.String)]
		NameEnglish,
		[TzField("NameGerman", TzFieldType.String)]
		NameGerman,
		nextID,
		Order,
		orderID,
		[TzField("ParentCOATreeViewFID", TzFieldType.Integer1m)]
		ParentCOATreeViewFID,
		// The item before it in its group (0: the first).
		[TzField("ParentGroupFID", TzFieldType.Integer0)]
		ParentGroupFID,
		CoaPrev = ParentGroupFID,
		[TzField("ParentID", TzFieldType.Integer1m)]
		ParentID,
		parentID = ParentID,
		ParentFID = ParentID,
		tcfFRNGroupFID = ParentID,
		// MoveCOATreeView and DeleteCOATreeView name the item's parent COATreeViewIDParent.
		COATreeViewIDParent = ParentID,
		Position,
		[TzField("PreviousFID", TzFieldType.Integer1m)]
		PreviousFID,
		[TzField("remarks", TzFieldType.String)]
		remarks,
		Sequence,
		shortName,
		SNr,
		[TzField("tcfAccArFID", TzFieldType.Integer1m)]
		tcfAccArFID,
		[TzField("tcfCoaFID", TzFieldType.Integer1m)]
		tcfCoaFID,
		TreeNum,
		[TzField("Type", TzFieldType.Integer0)]
		Type,
		type = Type,
		tcfTreeItemType = Type,
		// The item's kind: SaveCOATreeItem, GetCOATreeItem and MoveCOATreeView read it as ItemType/TreeItemType.
		ItemType = Type,
		itemType = Type,
		// The chart's save compares and keeps the item's type under this name.
		TreeItemType = Type,
		// The item shows no account amounts (to users without the right to see them).
		[TzField("noAccBalance", TzFieldType.False)]
		noAccBalance,
		// An item hidden in the reports, and one printed with its second name (SaveTreeItem sends
		// them, the chart reports read them).
		[TzField("isInvisible", TzFieldType.False)]
		isInvisible,
		[TzField("name2usage", TzFieldType.False)]
		name2usage
	}
}
