namespace IxtaVik
{
	[TzSetupTable(TzTable.CostCenter)]
	public enum TzCostCenterFilter
	{
		[TzField("CostCenterID", TzFieldType.Integer1m)]
		CostCenterID,
		costcenterID = CostCenterID,
		ID = CostCenterID,
		PKey = CostCenterID,
		[TzField("AccMethodFlag", TzFieldType.False)]
		AccMethodFlag,
		All,
		Class,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		ClientID = ClientFID,
		AdcMandtNr = ClientFID,
		COCCode,
		[TzField("Code", TzFieldType.String)]
		Code,
		code = Code,
		Comment,
		[TzField("completeMethod", TzFieldType.False)]
		completeMethod,
		CostCenterClientFID,
		[TzField("CostCenterDescription", TzFieldType.String)]
		CostCenterDescription,
		[TzField("CostCenterGroupFID", TzFieldType.Integer1m)]
		CostCenterGroupFID,
		[TzField("CostCenterIsCU", TzFieldType.False)]
		CostCenterIsCU,
		[TzField("CostCenterIsGroup", TzFieldType.False)]
		CostCenterIsGroup,
		[TzField("CostCenterParentFID", TzFieldType.Integer1m)]
		CostCenterParentFID,
		CostCenterType,
		Description,
		GroupFID,
		IDNumber,
		[TzField("IsDeactivated", TzFieldType.False)]
		IsDeactivated,
		// The cost centre tree's handlers name the flag InactiveFlag.
		InactiveFlag = IsDeactivated,
		IsEmpty,
		IsGroup,
		IsIncome,
		IsInterim,
		IsMethod,
		[TzField("IsProject", TzFieldType.False)]
		IsProject,
		// SaveProject marks a project IsActive.
		IsActive = IsProject,
		[TzField("Name", TzFieldType.String)]
		Name,
		None,
		[TzField("ParentId", TzFieldType.Integer1m)]
		ParentId,
		[TzField("SiblingId", TzFieldType.Integer1m)]
		SiblingId,
		[TzField("SrcClientID", TzFieldType.Integer1m)]
		SrcClientID,
		[TzField("SubTreeFlag", TzFieldType.False)]
		SubTreeFlag,
		[TzField("SuperID", TzFieldType.Integer1m)]
		SuperID,
		[TzField("T", TzFieldType.False)]
		T,
		UserID,
		// A project's dates, as SaveProject takes them.
		[TzField("startDate", TzFieldType.Date)]
		ValidDateFrom,
		[TzField("endDate", TzFieldType.Date)]
		ValidDateUntil,
		zComplete
	}
}
