namespace IxtaVik
{
	[TzSetupTable(TzTable.Assignment)]
	public enum TzAssignmentFilter
	{
		AssignmentID,
		PKey = AssignmentID,
		AccountID,
		All,
		[TzField("asgAccountFID", TzFieldType.Integer1m)]
		asgAccountFID,
		[TzField("asgCreditAccFID", TzFieldType.Integer1m)]
		asgCreditAccFID,
		[TzField("asgDebitAccFID", TzFieldType.Integer1m)]
		asgDebitAccFID,
		[TzField("asgInvoiceFID", TzFieldType.Integer1m)]
		asgInvoiceFID,
		[TzField("asgVATKeyFID", TzFieldType.Integer1m)]
		asgVATKeyFID,
		[TzField("CapitalPartnerFID", TzFieldType.Integer1m)]
		CapitalPartnerFID,
		[TzField("COATreeViewFID", TzFieldType.Integer1m)]
		COATreeViewFID,
		CoaTreeViewFID = COATreeViewFID,
		ContentType,
		[TzField("DepreciationFID", TzFieldType.Integer1m)]
		DepreciationFID,
		DisplayName,
		DocumentID,
		DocumentLinkKey,
		[TzField("InterestFID", TzFieldType.Integer1m)]
		InterestFID,
		[TzField("LiquidityGroupFID", TzFieldType.Integer1m)]
		LiquidityGroupFID,
		[TzField("PrivatePartnerFID", TzFieldType.Integer1m)]
		PrivatePartnerFID,
		URI
	}
}
