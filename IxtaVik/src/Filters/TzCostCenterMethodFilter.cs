namespace IxtaVik
{
	[TzSetupTable(TzTable.CostCenterMethod)]
	public enum TzCostCenterMethodFilter
	{
		CostCenterMethodID,
		ID = CostCenterMethodID,
		All,
		[TzField("CostCenterChildFID", TzFieldType.Integer1m)]
		CostCenterChildFID,
		costCenterChildFID = CostCenterChildFID,
		ChildID = CostCenterChildFID,
		CostCenterID = CostCenterChildFID,
		PreferedCostCenter = CostCenterChildFID,
		[TzField("CostCenterMasterFID", TzFieldType.Integer1m)]
		CostCenterMasterFID,
		costCenterMasterFID = CostCenterMasterFID,
		MasterID = CostCenterMasterFID,
		SourceCostCenterID = CostCenterMasterFID,
		ControllingCostCenter = CostCenterMasterFID,
		MethodID,
		[TzField("Percentage", TzFieldType.Decimal0)]
		Percentage,
		percentage = Percentage,
		Weight = Percentage,
		Sequence
	}
}
