namespace IxtaVik
{
	[TzSetupTable(TzTable.Assignment)]
	public enum TzAssignmentFilter
	{
		AssignmentID,
		AccountID,
		All,
		asgAccountFID,
		asgCreditAccFID,
		asgDebitAccFID,
		asgInvoiceFID,
		asgVATKeyFID,
		CapitalPartnerFID,
		COATreeViewFID,
		CoaTreeViewFID = COATreeViewFID,
		ContentType,
		DepreciationFID,
		DisplayName,
		DocumentID,
		DocumentLinkKey,
		InterestFID,
		LiquidityGroupFID,
		PKey,
		PrivatePartnerFID,
		URI
	}
}
