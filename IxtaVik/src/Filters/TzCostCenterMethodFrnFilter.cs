namespace IxtaVik
{
	[TzSetupTable(TzTable.CostCenterMethod, true)]
	public enum TzCostCenterMethodFrnFilter
	{
		AccountFID,
		[TzReference("ClientFID", TzCostCenterMethodFilter.CostCenterChildFID, TzCostCenterFilter.ClientFID)]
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
