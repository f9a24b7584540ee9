namespace IxtaVik
{
	[TzSetupTable(TzTable.CostCenterMethod)]
	public enum TzCostCenterMethodFilter
	{
		All,
		ChildID,
		ControllingCostCenter,
		CostCenterChildFID,
		costCenterChildFID = CostCenterChildFID,
		CostCenterID,
		CostCenterMasterFID,
		costCenterMasterFID = CostCenterMasterFID,
		CostCenterMethodID,
		ID,
		MasterID,
		MethodID,
		Percentage,
		percentage = Percentage,
		PreferedCostCenter,
		Sequence,
		SourceCostCenterID,
		Weight
	}
}
