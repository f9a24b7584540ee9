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
		InactiveFlag,
		IsActive,
		[TzField("IsDeactivated", TzFieldType.False)]
		IsDeactivated,
		IsEmpty,
		IsGroup,
		IsIncome,
		IsInterim,
		IsMethod,
		IsProject,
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
		[TzField("ValidDateFrom", TzFieldType.Date)]
		ValidDateFrom,
		[TzField("ValidDateUntil", TzFieldType.Date)]
		ValidDateUntil,
		zComplete
	}
}
