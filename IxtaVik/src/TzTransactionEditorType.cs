namespace IxtaVik
{
	public enum TzTransactionEditorType
	{
		Accounting,
		cCASH_TRANSACTION,
		cCreditNoteCreditor,
		cCreditNoteDebitor,
		cPayoutBank7,
		cPayoutBank8,
		cPayrecBank5,
		cPayrecBank6,
		SAP_Data
	}
}
