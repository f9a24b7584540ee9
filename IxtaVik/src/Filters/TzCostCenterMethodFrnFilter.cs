namespace IxtaVik
{
	[TzSetupTable(TzTable.CostCenterMethod, true)]
	public enum TzCostCenterMethodFrnFilter
	{
		AccountFID,
		ClientFID,
		Code,
		CostCenterChildFID,
		CostCenterMasterFID,
		CostCenterName,
		CostCenterSourceName,
		ListOrder,
		MethodName,
		Name
	}
}
