namespace IxtaVik
{
	[TzSetupTable(TzTable.Assignment, true)]
	public enum TzAssignmentFrnFilter
	{
		BalanceSheetItem,
		CashFlowItem,
		ChargeCode,
		ClientFID,
		COAFID,
		CoaID,
		FinAccount,
		FinAction,
		MainBalanceSheetItem,
		StandardAccount,
		StandardAccountName,
		StandardTaxCode
	}
}
