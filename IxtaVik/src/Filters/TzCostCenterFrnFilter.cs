namespace IxtaVik
{
	[TzSetupTable(TzTable.CostCenter, true)]
	public enum TzCostCenterFrnFilter
	{
		ClientID,
		CostCenterGroupName,
		CostCenterIncludesCostUnits,
		hasMethod,
		Invisible,
		[TzField("InWorkFlag", TzFieldType.False)]
		InWorkFlag,
		[TzField("IsCover", TzFieldType.False)]
		IsCover,
		[TzField("IsGroup", TzFieldType.False)]
		IsGroup,
		Len,
		Method,
		Name
	}
}
