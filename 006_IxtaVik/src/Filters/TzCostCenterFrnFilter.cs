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
		InWorkFlag,
		IsCover,
		IsGroup,
		Len,
		Method,
		Name
	}
}
