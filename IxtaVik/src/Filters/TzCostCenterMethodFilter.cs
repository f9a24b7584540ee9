namespace IxtaVik
{
	[TzSetupTable(TzTable.CostCenterMethod)]
	public enum TzCostCenterMethodFilter
	{
		CostCenterMethodID,
		ID = CostCenterMethodID,
		All,
		ChildID,
		[TzField("ControllingCostCenter", TzFieldType.Integer0)]
		ControllingCostCenter,
		[TzField("CostCenterChildFID", TzFieldType.Integer1m)]
		CostCenterChildFID,
		costCenterChildFID = CostCenterChildFID,
		CostCenterID,
		[TzField("CostCenterMasterFID", TzFieldType.Integer1m)]
		CostCenterMasterFID,
		costCenterMasterFID = CostCenterMasterFID,
		MasterID,
		MethodID,
		[TzField("Percentage", TzFieldType.Decimal0)]
		Percentage,
		percentage = Percentage,
		[TzField("PreferedCostCenter", TzFieldType.Integer0)]
		PreferedCostCenter,
		Sequence,
		[TzField("SourceCostCenterID", TzFieldType.Integer1m)]
		SourceCostCenterID,
		[TzField("Weight", TzFieldType.Decimal0)]
		Weight
	}
}
