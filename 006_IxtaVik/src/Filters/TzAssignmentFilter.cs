namespace IxtaVik
{
	[TzSetupTable(TzTable.Assignment)]
	public enum TzAssignmentFilter
	{
		AccountID,
		All,
		asgAccountFID,
		asgCreditAccFID,
		asgDebitAccFID,
		asgInvoiceFID,
		asgVATKeyFID,
		AssignmentID,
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
