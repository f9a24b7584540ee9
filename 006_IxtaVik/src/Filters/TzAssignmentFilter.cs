namespace IxtaVik
{
	// Its members are bits, All all of them: SaveCOATreeItem updates an assignment by All ^ PKey ^ COATreeViewFID, the other columns.
	[TzSetupTable(TzTable.Assignment), System.Flags]
	public enum TzAssignmentFilter
	{
		AssignmentID = 1 << 0,
		PKey = AssignmentID,
		AccountID = 1 << 1,
		All = (1 << 18) - 1,
		[TzField("asgAccountFID", TzFieldType.Integer1m)]
		asgAccountFID = 1 << 2,
		[TzField("asgCreditAccFID", TzFieldType.Integer1m)]
		asgCreditAccFID = 1 << 3,
		[TzField("asgDebitAccFID", TzFieldType.Integer1m)]
		asgDebitAccFID = 1 << 4,
		[TzField("asgInvoiceFID", TzFieldType.Integer1m)]
		asgInvoiceFID = 1 << 5,
		[TzField("asgVATKeyFID", TzFieldType.Integer1m)]
		asgVATKeyFID = 1 << 6,
		[TzField("CapitalPartnerFID", TzFieldType.Integer1m)]
		CapitalPartnerFID = 1 << 7,
		[TzField("COATreeViewFID", TzFieldType.Integer1m)]
		COATreeViewFID = 1 << 8,
		CoaTreeViewFID = COATreeViewFID,
		ContentType = 1 << 9,
		[TzField("DepreciationFID", TzFieldType.Integer1m)]
		DepreciationFID = 1 << 10,
		DisplayName = 1 << 11,
		DocumentID = 1 << 12,
		DocumentLinkKey = 1 << 13,
		[TzField("InterestFID", TzFieldType.Integer1m)]
		InterestFID = 1 << 14,
		[TzField("LiquidityGroupFID", TzFieldType.Integer1m)]
		LiquidityGroupFID = 1 << 15,
		[TzField("PrivatePartnerFID", TzFieldType.Integer1m)]
		PrivatePartnerFID = 1 << 16,
		URI = 1 << 17
	}
}
