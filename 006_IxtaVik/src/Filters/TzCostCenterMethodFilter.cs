namespace IxtaVik
{
	[TzSetupTable(TzTable.CostCenterMethod)]
	public enum TzCostCenterMethodFilter
	{
		CostCenterMethodID,
		ID = CostCenterMethodID,
		All,
		ChildID,
		ControllingCostCenter,
		CostCenterChildFID,
		costCenterChildFID = CostCenterChildFID,
		CostCenterID,
		CostCenterMasterFID,
		costCenterMasterFID = CostCenterMasterFID,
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
